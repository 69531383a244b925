/*
 * Runs a tile-matching board. Player drags swap the contents of neighbouring Block components,
 * runs of blockReleaseCount equal colours are released, columns drop, and new blocks spawn from
 * above. Each frame Update runs swap input, falling and judging, release completion, combo
 * tracking and hints, in that order. These stages wait on each other through the shared counters
 * swapTotal, fallTotal, releaseTotal and releaseFinish. Once all releases report finished,
 * ReleaseFinish refills the columns and sets judgeFlag, so the board is judged again after the
 * falls, and that loop is how chains form. A block's type is an int index into blockAttributeList,
 * which CreateBlocks builds once in Type enum order; optional stage data sets the colour count,
 * special cells and clear-block quotas.
 */
using System.Collections.Generic;
using UnityEngine;

// ブロック管理クラス
public class BlockManager:MonoBehaviour
{
	public Camera eyeCamera;

	public float swapTime = 0.175f;
	public float gravity = -2000f;

	// 時間ゲージ
	public TimeGauge timeGauge;
	/// <summary>
	/// Seconds given to the time gauge each time an AddTime block is released.
	/// </summary>
	public float addTimeBlockBonus = 20f;

	/// <summary>
	/// Of these four probability settings, only addTimeBlockProbability is read in this class; it
	/// is copied into the AddTime attribute's autoCreateProbability.
	/// </summary>
	public int lineReleaseBlockProbability;
	public int sameColorReleaseBlockProbability;
	public int bombBlockProbability;
	public int addTimeBlockProbability;

	/// <summary>
	/// One sprite per colour. blockColor indexes this list, and particleMaterials is read at the
	/// same indices, so it needs at least as many entries.
	/// </summary>
	public List<string> spriteNames = new List<string>{"block_1_1", "block_2_1", "block_3_1", "block_4_1", "block_5_1"};

	public List<Material> particleMaterials;

	public List<string> spriteNamesSameColorRelease = new List<string>{"block_1_2", "block_2_2", "block_3_2", "block_4_2", "block_5_2"};
	public Material sameColorReleaseParticeMaterial;

	public List<string> spriteNamesClearBlock = new List<string>{"block_8_1", "block_9_1", "block_10_1"};

	public string spriteNameLineXRelease = "block_18_1";
	public string spriteNameLineYRelease = "block_17_1";
	public string spriteNameCrossRelease = "block_14_1";

	public string spriteNameBomb = "block_16_1";

	public string spriteNameAddTime = "block_15_1";

	public string spriteNameHinderBlock = "block_11_1";
	public string spriteNameHinderBlock2 = "block_20_1";
	public Material plateExplosionMaterial;
	public Material hinderExplosionMaterial;
	public Material hinder2ExplosionMaterial;

	public string spriteNameLockBlock = "block_12_1";
	public Material lockExplosionMaterial;

	public string spriteNameHideBlock = "block_7_1";

	public string spriteNameSameColorRelease = "block_19_1";

	/// <summary>
	/// Built once by CreateBlocks. The entry at index n describes Type n, so every Block.type value
	/// is used as a direct index into this list.
	/// </summary>
	public List<Block.Attribute> blockAttributeList = new List<Block.Attribute>();

	public Block blockBase;
	/// <summary>
	/// Indexed [row, column], i.e. [indexY, indexX]. Row 0 is the top row, because rows are placed
	/// at decreasing local y.
	/// </summary>
	[HideInInspector]
	public Block[,] blocks;

	/// <summary>
	/// Colours come from the range 0..blockColorTotal-1. Stage data overrides this value, and it is
	/// also capped by each type's sprite count.
	/// </summary>
	public int blockColorTotal = 5;
	public int blockTotalX = 9;
	public int blockTotalY = 9;
	public float blockOffsetX = 10f;
	public float blockOffsetY = 10f;

	/// <summary>
	/// Extra height above the top row from which newly created blocks start their fall.
	/// </summary>
	public float blockCreateHeight = 180f;

	/// <summary>
	/// True only until the first CreateBlocks call completes. Later calls, such as the reshuffle
	/// from UpdateHint, keep the existing blocks and types and re-roll colours only.
	/// </summary>
	[HideInInspector]
	public bool firstCreate = true;
	[HideInInspector]
	public int plateTotal;

	/// <summary>
	/// The *Total counters are how many clear blocks of each kind the stage calls for. The *Exist
	/// counters rise each time one is placed here. BlockReleaseAndCreate keeps spawning kinds whose
	/// Exist is below Total, while clearBlockExist stays under clearBlockExistMax.
	/// </summary>
	[HideInInspector]
	public int clearBlockATotal;
	[HideInInspector]
	public int clearBlockBTotal;
	[HideInInspector]
	public int clearBlockCTotal;
	[HideInInspector]
	public int clearBlockAExist;
	[HideInInspector]
	public int clearBlockBExist;
	[HideInInspector]
	public int clearBlockCExist;
	[HideInInspector]
	public int clearBlockExist;
	[HideInInspector]
	public int clearBlockExistMax;

	public List<CallMethod> swapSuccessCallMethodList = new List<CallMethod>();

	/// <summary>
	/// Length of run that counts as a match. It is used by SameCheck, Judge and the initial
	/// placement that avoids ready-made matches.
	/// </summary>
	public int blockReleaseCount = 5;

	public List<CallMethod> judgeTimingCallMethodList = new List<CallMethod>();
	public List<System.Action> blockReleaseFuncs = new List<System.Action>();

	public float blockReleaseTime = 0.2f;

	public AudioSource releaseSound;

	public AudioSource fallFinishSound;

	/// <summary>
	/// When not Normal, the next block created by BlockReleaseAndCreate takes this type once, and
	/// the field then resets to Normal.
	/// </summary>
	public Type debugCreateType = Type.Normal;

	public List<CallMethod> comboFinishCallMethodList = new List<CallMethod>();

	public tk2dSprite hintMark;
	public float hintTime = 3f;
	[HideInInspector]
	public Block hintBlockA;
	[HideInInspector]
	public Block hintBlockB;

	/// <summary>
	/// Set whenever anything is moving. UpdateHint uses it to scan the board for a possible move
	/// only once per idle period.
	/// </summary>
	private bool cantSameCheckFlag = true;
	private float hintTimer;
	/// <summary>
	/// Parallel lists. Entry k of each holds the two blocks of one candidate swap found by the hint
	/// scan.
	/// </summary>
	private List<Block> hintBlockAList = new List<Block>();
	private List<Block> hintBlockBList = new List<Block>();

	/// <summary>
	/// Screen position of the pointer when a block was caught. SwapJudge compares the current
	/// pointer with it to pick the drag direction.
	/// </summary>
	private Vector3 catchPos;
	/// <summary>
	/// Phase cycling from -π to π. Its sine drives the pulse of both the caught block and the hint
	/// blocks.
	/// </summary>
	private float catchCurve;
	/// <summary>
	/// Scratch values that BlockSwap uses while exchanging two blocks' state.
	/// </summary>
	private Vector3 vecTemp;
	private int intTemp;
	private Block.Status statusTemp;
	/// <summary>
	/// Time spent waiting for falls and swaps to finish before judging; UpdateJudge clears the
	/// counters after 7 seconds.
	/// </summary>
	private float fallWaitTime;

	[HideInInspector]
	public bool stopFlag;

	/// <summary>
	/// Values double as indices into blockAttributeList. CreateBlocks adds exactly one attribute
	/// per value before Total, in this same order, so inserting or reordering members requires the
	/// same change there.
	/// </summary>
	public enum Type
	{
		Normal,
		SameColorRelease,
		AutoReleaseSameColorRelease,
		Bomb,
		AutoReleaseBomb,
		LineXRelease,
		LineYRelease,
		AutoReleaseLineXRelease,
		AutoReleaseLineYRelease,
		CrossRelease,
		AutoReleaseCrossRelease,
		AddTime,
		Clear,
		Hinder,
		Hinder2,
		Empty,
		Lock,
		Hide,
		Wall,
		Total
	}

	private void Start()
	{
		Init();
	}

	/// <summary>
	/// Builds the board first, because every later Init and Update step reads blocks.
	/// </summary>
	public void Init()
	{
		CreateBlocks();
		InitStop();
		InitSwap();
		InitJudge();
		InitBlockRelease();
		InitCombo();
		InitHint();
	}

	private void Update()
	{
		// While stopped, none of the stages advance, so counters and timers are frozen rather than
		// reset.
		if(stopFlag)
		{
			return;
		}

		UpdateSwap();
		UpdateJudge();
		UpdateBlockRelease();
		UpdateCombo();
		UpdateHint();
	}

	/// <summary>
	/// Builds the attribute table on the first call, creates or reuses one Block per cell, and
	/// positions each one. It then colours each cell so no run of blockReleaseCount forms, and on
	/// the first call applies stage data. Position example: with the base at (0,0) and offsets of
	/// 10, blocks[2,3] goes to (30,-20).
	/// </summary>
	public void CreateBlocks()
	{
		if(blockBase == null)
		{
			Debug.LogError("blockBaseが指定されていません");
			return;
		}
		if(blockBase.sprite == null)
		{
			Debug.LogError("spriteが指定されていません");
		}

		// The attributes are added in Type enum order. Each Add fixes the index that type values
		// refer to, so the order of these blocks must stay as it is.
		if(firstCreate)
		{
			Block.Attribute blockAttribute = new Block.Attribute();
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
				blockAttribute.particleMaterialList.Add(particleMaterials[i]);
			}
			blockAttributeList.Add(blockAttribute);

			// SameColorRelease. It can be swapped with any listed type without forming a match,
			// and the swapRelease lists group the partner types by which combined effect they
			// trigger.
			blockAttribute = new Block.Attribute();
			blockAttribute.specialCreateSameX = 5;
			blockAttribute.specialCreateSameY = 5;
			blockAttribute.sameCheckFlag = false;
			blockAttribute.swapPossibleTypeList.Add((int)Type.Normal);
			blockAttribute.swapPossibleTypeList.Add((int)Type.AddTime);
			blockAttribute.swapPossibleTypeList.Add((int)Type.LineXRelease);
			blockAttribute.swapPossibleTypeList.Add((int)Type.LineYRelease);
			blockAttribute.swapPossibleTypeList.Add((int)Type.CrossRelease);
			blockAttribute.swapPossibleTypeList.Add((int)Type.Bomb);
			blockAttribute.swapPossibleTypeList.Add((int)Type.SameColorRelease);
			blockAttribute.swapReleaseTypeSameColorList.Add((int)Type.Normal);
			blockAttribute.swapReleaseTypeSameColorList.Add((int)Type.AddTime);
			blockAttribute.swapReleaseTypeSameColorLineReleaseList.Add((int)Type.LineXRelease);
			blockAttribute.swapReleaseTypeSameColorLineReleaseList.Add((int)Type.LineYRelease);
			blockAttribute.swapReleaseTypeSameColorLineReleaseList.Add((int)Type.CrossRelease);
			blockAttribute.swapReleaseTypeDoubleSameColorReleaseList.Add((int)Type.Bomb);
			blockAttribute.swapReleaseTypeAllReleaseList.Add((int)Type.SameColorRelease);
			blockAttribute.bonusParticleMaterialList.Add(sameColorReleaseParticeMaterial);
			blockAttribute.spriteNames.Add(spriteNameSameColorRelease);
			blockAttribute.particleMaterialList.Add(sameColorReleaseParticeMaterial);
			blockAttributeList.Add(blockAttribute);

			blockAttribute = new Block.Attribute();
			blockAttribute.sameColorReleaseFlag = true;
			blockAttribute.sameCheckFlag = false;
			blockAttribute.autoRelease = true;
			blockAttribute.bonusParticleMaterialList.Add(sameColorReleaseParticeMaterial);
			blockAttribute.spriteNames.Add(spriteNameSameColorRelease);
			blockAttribute.particleMaterialList.Add(sameColorReleaseParticeMaterial);
			blockAttributeList.Add(blockAttribute);

			// Bomb. specialCreateCross lets BlockReleaseStartY create it on a cell where a
			// horizontal and a vertical run cross, and its release turns it into AutoReleaseBomb
			// rather than emptying the cell.
			blockAttribute = new Block.Attribute();
			blockAttribute.specialCreateCross = true;
			blockAttribute.nineReleaseFlag = true;
			blockAttribute.onSpriteName = spriteNameBomb;
			blockAttribute.releaseChangeType = (int)Type.AutoReleaseBomb;
			blockAttribute.swapPossibleTypeList.Add((int)Type.LineXRelease);
			blockAttribute.swapPossibleTypeList.Add((int)Type.LineYRelease);
			blockAttribute.swapPossibleTypeList.Add((int)Type.Bomb);
			blockAttribute.swapReleaseTypeNineCrossReleaseList.Add((int)Type.LineXRelease);
			blockAttribute.swapReleaseTypeNineCrossReleaseList.Add((int)Type.LineYRelease);
			blockAttribute.swapReleaseTypeNineBombList.Add((int)Type.Bomb);
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
				blockAttribute.particleMaterialList.Add(particleMaterials[i]);
			}
			blockAttributeList.Add(blockAttribute);

			blockAttribute = new Block.Attribute();
			blockAttribute.nineReleaseFlag = true;
			blockAttribute.autoRelease = true;
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
				blockAttribute.particleMaterialList.Add(particleMaterials[i]);
				blockAttribute.bonusParticleMaterialList.Add(particleMaterials[i]);
			}
			blockAttributeList.Add(blockAttribute);

			// LineXRelease comes from a vertical run (specialCreateSameY), and LineYRelease below
			// comes from a horizontal run (specialCreateSameX), both at a run length of 4 or more.
			blockAttribute = new Block.Attribute();
			blockAttribute.specialCreateSameY = 4;
			blockAttribute.lineXReleaseFlag = true;
			blockAttribute.swapPossibleTypeList.Add((int)Type.LineXRelease);
			blockAttribute.swapPossibleTypeList.Add((int)Type.LineYRelease);
			blockAttribute.swapReleaseTypeCrossReleaseList.Add((int)Type.LineXRelease);
			blockAttribute.swapReleaseTypeCrossReleaseList.Add((int)Type.LineYRelease);
			blockAttribute.onSpriteName = spriteNameLineXRelease;
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
				blockAttribute.particleMaterialList.Add(particleMaterials[i]);
			}
			blockAttributeList.Add(blockAttribute);

			blockAttribute = new Block.Attribute();
			blockAttribute.specialCreateSameX = 4;
			blockAttribute.lineYReleaseFlag = true;
			blockAttribute.swapPossibleTypeList.Add((int)Type.LineYRelease);
			blockAttribute.swapReleaseTypeCrossReleaseList.Add((int)Type.LineYRelease);
			blockAttribute.onSpriteName = spriteNameLineYRelease;
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
				blockAttribute.particleMaterialList.Add(particleMaterials[i]);
			}
			blockAttributeList.Add(blockAttribute);

			blockAttribute = new Block.Attribute();
			blockAttribute.lineXReleaseFlag = true;
			blockAttribute.autoRelease = true;
			blockAttribute.onSpriteName = spriteNameLineXRelease;
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
				blockAttribute.particleMaterialList.Add(particleMaterials[i]);
				blockAttribute.bonusParticleMaterialList.Add(particleMaterials[i]);
			}
			blockAttributeList.Add(blockAttribute);

			blockAttribute = new Block.Attribute();
			blockAttribute.lineYReleaseFlag = true;
			blockAttribute.autoRelease = true;
			blockAttribute.onSpriteName = spriteNameLineYRelease;
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
				blockAttribute.particleMaterialList.Add(particleMaterials[i]);
				blockAttribute.bonusParticleMaterialList.Add(particleMaterials[i]);
			}
			blockAttributeList.Add(blockAttribute);

			blockAttribute = new Block.Attribute();
			blockAttribute.lineXReleaseFlag = true;
			blockAttribute.lineYReleaseFlag = true;
			blockAttribute.onSpriteName = spriteNameCrossRelease;
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
				blockAttribute.particleMaterialList.Add(particleMaterials[i]);
			}
			blockAttributeList.Add(blockAttribute);

			blockAttribute = new Block.Attribute();
			blockAttribute.lineXReleaseFlag = true;
			blockAttribute.lineYReleaseFlag = true;
			blockAttribute.autoRelease = true;
			blockAttribute.onSpriteName = spriteNameCrossRelease;
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
				blockAttribute.particleMaterialList.Add(particleMaterials[i]);
				blockAttribute.bonusParticleMaterialList.Add(particleMaterials[i]);
			}
			blockAttributeList.Add(blockAttribute);

			// The time bonus is applied through releaseFinishMethodList, which ReleaseFinish sends
			// for each released block of this type as its cell is refilled.
			blockAttribute = new Block.Attribute();
			blockAttribute.autoCreateProbability = addTimeBlockProbability;
			blockAttribute.releaseFinishMethodList.Add(new CallMethod(gameObject, "AddTimeBlockBonus", string.Empty));
			blockAttribute.onSpriteName = spriteNameAddTime;
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
				blockAttribute.particleMaterialList.Add(particleMaterials[i]);
			}
			blockAttributeList.Add(blockAttribute);

			// Clear blocks cannot be matched or released by the normal paths and use their own
			// three sprites. The initial placement loop skips them because they have at most 3
			// sprites.
			blockAttribute = new Block.Attribute();
			blockAttribute.clearBlockFlag = true;
			blockAttribute.sameCheckFlag = false;
			blockAttribute.releasePossible = false;
			for(int i = 0; i < this.spriteNamesClearBlock.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNamesClearBlock[i]);
			}
			blockAttributeList.Add(blockAttribute);

			// Hinder and Hinder2 stay in place, and ReleaseFinish releases them when a
			// non-side-release neighbour is released. Hinder2 becomes Hinder on release, so it
			// takes two hits.
			blockAttribute = new Block.Attribute();
			blockAttribute.sameCheckFlag = false;
			blockAttribute.fallFlag = false;
			blockAttribute.swapPossible = false;
			blockAttribute.sideReleaseFlag = true;
			blockAttribute.spriteNames.Add(this.spriteNameHinderBlock);
			blockAttribute.explosionMaterial = hinderExplosionMaterial;
			blockAttributeList.Add(blockAttribute);

			blockAttribute = new Block.Attribute();
			blockAttribute.sameCheckFlag = false;
			blockAttribute.fallFlag = false;
			blockAttribute.swapPossible = false;
			blockAttribute.releaseChangeType = (int)Type.Hinder;
			blockAttribute.sideReleaseFlag = true;
			blockAttribute.spriteNames.Add(this.spriteNameHinderBlock2);
			blockAttribute.explosionMaterial = hinder2ExplosionMaterial;
			blockAttributeList.Add(blockAttribute);

			// Empty cells are marked for refilling in ReleaseFinish, and UpdateJudge lets blocks
			// drop or slide into them.
			blockAttribute = new Block.Attribute();
			blockAttribute.emptyFlag = true;
			blockAttribute.sameCheckFlag = false;
			blockAttribute.fallFlag = false;
			blockAttribute.swapPossible = false;
			blockAttributeList.Add(blockAttribute);

			blockAttribute = new Block.Attribute();
			blockAttribute.fallFlag = false;
			blockAttribute.swapPossible = false;
			blockAttribute.releaseChangeType = (int)Type.Normal;
			blockAttribute.onSpriteName = spriteNameLockBlock;
			blockAttribute.explosionMaterial = lockExplosionMaterial;
			for(int i = 0; i < this.spriteNames.Count; ++ i)
			{
				blockAttribute.spriteNames.Add(this.spriteNames[i]);
			}
			blockAttributeList.Add(blockAttribute);

			// Hide and Wall have throughFlag, so BlockReleaseAndCreate skips over them when
			// pulling blocks down and falling blocks pass through those cells.
			blockAttribute = new Block.Attribute();
			blockAttribute.sameCheckFlag = false;
			blockAttribute.releasePossible = false;
			blockAttribute.fallFlag = false;
			blockAttribute.swapPossible = false;
			blockAttribute.onSpriteName = spriteNameHideBlock;
			blockAttribute.throughFlag = true;
			blockAttributeList.Add(blockAttribute);

			blockAttribute = new Block.Attribute();
			blockAttribute.sameCheckFlag = false;
			blockAttribute.releasePossible = false;
			blockAttribute.fallFlag = false;
			blockAttribute.swapPossible = false;
			blockAttribute.throughFlag = true;
			blockAttributeList.Add(blockAttribute);

		}

		// The array is kept across calls, so a reshuffle reuses the same Block objects.
		if(blocks == null)
		{
			blocks = new Block[blockTotalY, blockTotalX];
		}

		// ステージデータのロード
		if(StageData.stageNumber != -1 && firstCreate)
		{
			this.blockColorTotal = int.Parse(StageData.data[(StageData.stageNumber - 1) * 7]);
			plateTotal = 0;
			clearBlockAExist = 0;
			clearBlockBExist = 0;
			clearBlockCExist = 0;
			clearBlockExist = 0;
			clearBlockATotal = int.Parse(StageData.data[(StageData.stageNumber - 1) * 7 + 3]);
			clearBlockBTotal = int.Parse(StageData.data[(StageData.stageNumber - 1) * 7 + 4]);
			clearBlockCTotal = int.Parse(StageData.data[(StageData.stageNumber - 1) * 7 + 5]);
			clearBlockExistMax = int.Parse(StageData.data[(StageData.stageNumber - 1) * 7 + 2]);
			// When any clear block is required, at least one must be allowed on the board,
			// otherwise they could never appear.
			if(clearBlockATotal > 0 || clearBlockBTotal > 0 || clearBlockCTotal > 0)
			{
				if(clearBlockExistMax <= 0)
				{
					clearBlockExistMax = 1;
				}
			}
		}

		for(int i = 0; i < this.blockTotalY; ++ i)
		{
			for(int j = 0; j < this.blockTotalX; ++ j)
			{
				if(blocks[i, j] == null)
				{
					// Clones the template, which is disabled at the end of this method, and
					// parents it beside the template.
					blocks[i, j] = ((GameObject)GameObject.Instantiate(blockBase.gameObject)).GetComponent<Block>();
					blocks[i,j].transform.parent = this.blockBase.transform.parent;
					blocks[i, j].name = "Block" + i + "_" + j;
				}

				Vector3 v = blocks[i, j].transform.localPosition;
				v.x = this.blockBase.transform.localPosition.x + this.blockOffsetX * j;
				v.y = this.blockBase.transform.localPosition.y - this.blockOffsetY * i;
				blocks[i, j].transform.localPosition = v;

				blocks[i, j].transform.localScale = this.blockBase.transform.localScale;
				blocks[i, j].sprite.transform.localEulerAngles = Vector3.zero;

				blocks[i, j].releaseFlag = false;

				blocks[i, j].status = Block.Status.Wait;

				blocks[i, j].indexX = j;
				blocks[i, j].indexY = i;

				blocks[i, j].blockPos = Vector3.zero;

				// Only the first build sets every cell to Normal. A reshuffle keeps each cell's
				// current type and only re-rolls its colour below.
				if(firstCreate)
				{
					blocks[i, j].SetType((int)Type.Normal);
				}

				// ブロックがそろわないように初期配置
				int loopCount = 0;
				// Draws random colours until the cell does not finish a run with the
				// blockReleaseCount-1 cells to its left or above it. With the count at 5, a cell
				// is rejected only if the four cells directly left, or the four directly above,
				// all share its colour. After 100 tries it keeps the last colour.
				while(true)
				{
					if(loopCount > 100)
					{
						Debug.Log("error");
						break;
					}
					++ loopCount;
					// Types with 3 or fewer sprites, for example the clear blocks and
					// single-sprite specials, keep their colour.
					if(blockAttributeList[blocks[i, j].type].spriteNames.Count <= 3)
					{
						break;
					}
					int colorTotal = blockAttributeList[blocks[i, j].type].spriteNames.Count;
					if(colorTotal > blockColorTotal)
					{
						colorTotal = blockColorTotal;
					}
					blocks[i, j].ChangeBlockColor(Random.Range(0, colorTotal));

					bool colorSame = false;
					// Breaks on the first cell that differs or lies off the board, so colorSame is
					// set only if all blockReleaseCount-1 earlier cells match.
					for(int k = 1; k < blockReleaseCount; ++ k)
					{
						if(j - k >= 0 && blocks[i, j].blockColor == blocks[i, j-k].blockColor)
						{
							if(k >= blockReleaseCount - 1)
							{
								colorSame = true;
							}
						}
						else
						{
							break;
						}
					}
					if(colorSame == true)
					{
						continue;
					}

					for(int k = 1; k < blockReleaseCount; ++ k)
					{
						if(i - k >= 0 && blocks[i, j].blockColor == blocks[i-k, j].blockColor)
						{
							if(k >= blockReleaseCount - 1)
							{
								colorSame = true;
							}
						}
						else
						{
							break;
						}
					}
					if(colorSame == true)
					{
						continue;
					}

					break;
				}

				// ステージデータの反映
				if(StageData.stageNumber != -1 && firstCreate)
				{
					// The layout string holds one character per cell in row-major order, at index
					// j + i*blockTotalX. Digits set plate life in groups of three, for Normal,
					// Hinder and Lock cells, and 'd' to 'f' do the same for Hinder2. 'a' to 'c'
					// place clear blocks, '*' a Hide cell and 'g' a Wall. Any other character
					// leaves the cell Normal.
					char c = StageData.data[(StageData.stageNumber - 1) * 7 + 6][j + i * blockTotalX];
					// プレートブロック作成
					if(c >= '0' && c <= '2')
					{
						// Plate life is 0 to 2. Only cells with life above 0 add to plateTotal.
						int getPlateLife = c - '0';
						this.blocks[i, j].SetPlateLife(getPlateLife);
						if(getPlateLife > 0)
						{
							plateTotal ++;
						}
					}
					// プレート(鎖)ブロック作成
					else if(c >= '3' && c <= '5')
					{
						int getPlateLife = c - '3';
						this.blocks[i, j].SetPlateLife(getPlateLife);
						if(getPlateLife > 0)
						{
							plateTotal ++;
						}
						this.blocks[i, j].SetType((int)Type.Hinder);
					}
					// プレート(木)ブロック作成
					else if(c >= 'd' && c <= 'f')
					{
						int getPlateLife = c - 'd';
						this.blocks[i, j].SetPlateLife(getPlateLife);
						if(getPlateLife > 0)
						{
							plateTotal ++;
						}
						this.blocks[i, j].SetType((int)Type.Hinder2);
					}
					// クリアブロック作成
					else if(c >= 'a' && c <= 'c')
					{
						// The clear kind is stored as the block's colour: 'a' gives 0, 'b' 1 and
						// 'c' 2.
						int getIndex = c - 'a';
						this.blocks[i, j].ChangeBlockColor(getIndex);
						this.blocks[i, j].SetType((int)Type.Clear);

						switch(c)
						{
							case 'a':
								// A preplaced clear block raises its kind's quota as well as its
								// on-board count, so it does not use up the quota read from the
								// stage data.
								clearBlockATotal ++;
								clearBlockAExist ++;
								break;
							case 'b':
								clearBlockBTotal ++;
								clearBlockBExist ++;
								break;
							case 'c':
								clearBlockCTotal ++;
								clearBlockCExist ++;
								break;
						}
						clearBlockExist ++;
					}
					// ロックブロック作成
					else if(c >= '6' && c <= '8')
					{
						int getPlateLife = c - '6';
						this.blocks[i, j].SetPlateLife(getPlateLife);
						if(getPlateLife > 0)
						{
							plateTotal ++;
						}
						this.blocks[i, j].SetType((int)Type.Lock);
					}
					// 空マスブロック
					else
					{
						switch(c)
						{
							case '*':
								this.blocks[i, j].SetType((int)Type.Hide);
								break;
							case 'g':
								this.blocks[i, j].SetType((int)Type.Wall);
								break;
						}
					}
				}
			}
		}
		// The template is hidden once the grid exists. It still supplies positions and scale on
		// later calls.
		blockBase.gameObject.SetActive(false);
		firstCreate = false;
	}

	/// <summary>
	/// The AddTime attribute names this method in a string, so renaming it requires changing that
	/// string too.
	/// </summary>
	public void AddTimeBlockBonus()
	{
		timeGauge.AddTime(addTimeBlockBonus);
	}

	// ブロックスワップ

	public Block catchBlock{get; private set;}
	public Block swapBlock{get; private set;}
	/// <summary>
	/// Hold the last swap's blocks after catchBlock and swapBlock are cleared. BlockReleaseStartX
	/// and BlockReleaseStartY use them to put the special block on a cell the player moved.
	/// </summary>
	public Block catchBlockPrev{get; private set;}
	public Block swapBlockPrev{get; private set;}

	/// <summary>
	/// Count of swap animations in progress. Judging, release completion, combo reset and hints all
	/// wait until it is zero.
	/// </summary>
	public int swapTotal{get; set;}

	private void InitSwap()
	{
		catchBlock = null;
		swapBlock = null;
	}

	private void UpdateSwap()
	{
		// Advances by 0.1 per frame and wraps from π to -π. The sine therefore swings the caught
		// block's scale between 0.75 and 1.25.
		catchCurve = catchCurve < Mathf.PI ? catchCurve + 0.1f : -Mathf.PI;
		float catchMultiply = Mathf.Sin(catchCurve);

		// マウスを押した
		if(Input.GetMouseButtonDown(0))
		{
			Catch();
		}

		// A swap is attempted while the button is held (dragging) or once Catch has chosen a
		// neighbour (tap-tap selection).
		if(catchBlock != null)
		{
			catchBlock.sprite.transform.localScale = Vector3.one * (1 + catchMultiply * 0.25f);

			// マウスを押している間かスワップするブロック選択状態
			if(Input.GetMouseButton(0) || swapBlock != null)
			{
				SwapJudge();
			}
		}
	}

	/// <summary>
	/// Finds the block nearest the pointer in screen space. If a block is already caught, tapping
	/// an orthogonal neighbour chooses it as the swap partner, and tapping a block further away
	/// catches that block instead.
	/// </summary>
	private void Catch()
	{
		// マウス座標の取得
		Vector3 mousePos = Input.mousePosition;
		float minDistance = 1000000;
		float distance;
		Block catchBlochOld = null;
		for(int i = 0; i < blockTotalX; ++ i)
		{
			for(int j = 0; j < blockTotalY; ++ j)
			{
				// マウスの位置とチップの距離を測る
				distance = Vector2.Distance(eyeCamera.WorldToScreenPoint(blocks[j, i].transform.position), mousePos);
				if(distance < minDistance) {
					// 今までのチップより近ければ結果格納
					minDistance = distance;
					catchBlochOld = blocks[j, i];
				}
			}
		}

		// 掴めない場合
		if(blockAttributeList[catchBlochOld.type].swapPossible == false)
		{
			return;
		}

		if(catchBlock != null)
		{
			// スワップ選択用
			int idxSum = Mathf.Abs(catchBlochOld.indexX - catchBlock.indexX) + Mathf.Abs(catchBlochOld.indexY - catchBlock.indexY);
			if(idxSum <= 1)
			{
				if(idxSum == 0)
				{
					return;
				}
				// スワップするブロック
				swapBlock = catchBlochOld;
				return;
			}
			else
			{
				catchBlock.sprite.transform.localScale = Vector3.one;
			}
		}

		// つかんだブロック
		catchPos = mousePos;
		catchBlock = catchBlochOld;
		// The catch is dropped if the block is moving or being released, or if the pointer is
		// farther than blockOffsetX screen units from the nearest block centre.
		if(catchBlock.status != Block.Status.Wait || catchBlock.releaseFlag || minDistance > blockOffsetX)
		{
			catchBlock = null;
		}
	}

	/// <summary>
	/// Resolves the swap partner from the drag if none was tapped, then tries the swap and always
	/// clears the catch afterwards. When the partner would lie off the board, swapBlock stays null
	/// and the call only deselects.
	/// </summary>
	private void SwapJudge()
	{
		// マウスの位置
		if(swapBlock == null)
		{
			Vector3 mousePos = Input.mousePosition;
			float minDistance = 1000000;
			float distance;
			Block catchBlochOld = null;
			for(int i = 0; i < blockTotalX; ++ i)
			{
				for(int j = 0; j < blockTotalY; ++ j)
				{
					distance = Vector2.Distance(eyeCamera.WorldToScreenPoint(blocks[j, i].transform.position), mousePos);
					if(distance < minDistance) {
						minDistance = distance;
						catchBlochOld = blocks[j, i];
					}
				}
			}

			// While the pointer is still over the caught block, no direction has been chosen yet,
			// so the catch is kept.
			if(catchBlochOld != null && catchBlochOld.indexX == catchBlock.indexX && catchBlochOld.indexY == catchBlock.indexY)
			{
				return;
			}

			// The axis with the larger pointer movement wins. Screen y grows upward while row
			// indices grow downward, so a positive y drag selects the row above, indexY-1.
			Vector3 disPos = Input.mousePosition - catchPos;
			if(Mathf.Abs(disPos.x) > Mathf.Abs(disPos.y))
			{
				if(disPos.x < 0)
				{
					if(catchBlock.indexX - 1 >= 0)
					{
						swapBlock = blocks[catchBlock.indexY, catchBlock.indexX - 1];
					}
				}
				else
				{
					if(catchBlock.indexX + 1 < blockTotalX)
					{
						swapBlock = blocks[catchBlock.indexY, catchBlock.indexX + 1];
					}
				}
			}
			else
			{
				if(disPos.y > 0)
				{
					if(catchBlock.indexY - 1 >= 0)
					{
						swapBlock = blocks[catchBlock.indexY - 1, catchBlock.indexX];
					}
				}
				else
				{
					if(catchBlock.indexY + 1 < blockTotalY)
					{
						swapBlock = blocks[catchBlock.indexY + 1, catchBlock.indexX];
					}
				}
			}
		}

		// 盤面の外へのスワップは選択解除のみ
		if(swapBlock != null)
		{
			// While the board is releasing, the method returns early and keeps the catch, so the
			// swap is retried on a later frame.
			if(releaseFlag)
			{
				return;
			}

			// When either block is busy, the swap is abandoned: nothing moves and the catch is
			// cleared below.
			if(swapBlock.releaseFlag || swapBlock.status != Block.Status.Wait || catchBlock.releaseFlag || catchBlock.status != Block.Status.Wait)
			{

			}
			else
			{
				if(blockAttributeList[swapBlock.type].swapPossible == false)
				{
					swapBlock = null;
					return;
				}

				// On success the contents are exchanged now, so Judge later sees the new layout.
				// SwapStart runs for both outcomes and receives the flag.
				bool swapSuccessFlag = SwapSuccess(catchBlock, swapBlock);

				if(swapSuccessFlag)
				{
					BlockSwap(catchBlock, swapBlock);
					for(int i = 0; i < swapSuccessCallMethodList.Count; ++ i)
					{
						swapSuccessCallMethodList[i].Send();
					}
				}
				catchBlock.SwapStart(swapBlock, swapSuccessFlag);
				swapBlock.SwapStart(catchBlock, swapSuccessFlag);

			}
		}

		catchBlock.sprite.transform.localScale = Vector3.one;
		catchBlockPrev = catchBlock;
		catchBlock = null;
		swapBlockPrev = swapBlock;
		swapBlock = null;
	}

	// 一時的にスワップして、役ができたらスワップ継続
	private bool SwapSuccess(Block blockA, Block blockB)
	{
		// 基本スワップ不可だったら
		if(blockAttributeList[blockA.type].swapPossible == false || blockAttributeList[blockB.type].swapPossible == false)
		{
			return false;
		}

		for(int i = 0; i < blockAttributeList[blockA.type].swapPossibleTypeList.Count; ++ i)
		{
			if(blockAttributeList[blockA.type].swapPossibleTypeList[i] == blockB.type)
			{
				// スワップ可
				return true;
			}
		}
		for(int i = 0; i < blockAttributeList[blockB.type].swapPossibleTypeList.Count; ++ i)
		{
			if(blockAttributeList[blockB.type].swapPossibleTypeList[i] == blockA.type)
			{
				// スワップ可
				return true;
			}
		}

		// スワップ
		BlockSwap(blockA, blockB);
		bool result = SameCheck(blockA) || SameCheck(blockB);
		// スワップ戻す
		BlockSwap(blockA, blockB);
		return result;
	}

	// 指定ブロックの上下左右にnブロック以上同じブロックがあるか
	private bool SameCheck(Block center)
	{
		Block block;
		int sameTotalX = 0;
		int sameTotalY = 0;

		int startX = center.indexX - blockReleaseCount;
		int goalX = center.indexX + blockReleaseCount;
		int startY = center.indexY - blockReleaseCount;
		int goalY = center.indexY + blockReleaseCount;

		if(startX < 0)
		{
			startX = 0;
		}
		if(goalX >= blockTotalX)
		{
			goalX = blockTotalX - 1;
		}
		if(startY < 0)
		{
			startY = 0;
		}
		if(goalY >= blockTotalY)
		{
			goalY = blockTotalY - 1;
		}

		for(int i = startX; i <= goalX; ++ i)
		{
			block = blocks[center.indexY, i];
			if(block.blockColor == center.blockColor && block.status == Block.Status.Wait && blockAttributeList[block.type].sameCheckFlag && block.releaseFlag == false)
			{
				sameTotalX ++;
			}
			else
			{
				// When a run has already reached the threshold, the scan stops here so the
				// mismatch does not reset the count.
				if(sameTotalX >= blockReleaseCount)
				{
					break;
				}
				sameTotalX = 0;
			}
		}

		for(int i = startY; i <= goalY; ++ i)
		{
			block = blocks[i, center.indexX];
			if(block.blockColor == center.blockColor && block.status == Block.Status.Wait && blockAttributeList[block.type].sameCheckFlag && block.releaseFlag == false)
			{
				sameTotalY ++;
			}
			else
			{
				if(sameTotalY >= blockReleaseCount)
				{
					break;
				}
				sameTotalY = 0;
			}
		}

		if(sameTotalX >= blockReleaseCount || sameTotalY >= blockReleaseCount)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Exchanges the contents of two cells: colour, status, release flag, pending change type,
	/// sprite offset, scale and type. The GameObjects and their indexX/indexY stay where they are,
	/// so blocks[y,x] always stays tied to its grid position. Type is applied last, after the
	/// colour.
	/// </summary>
	public void BlockSwap(Block blockA, Block blockB)
	{
		intTemp = blockA.blockColor;
		blockA.ChangeBlockColor(blockB.blockColor);
		blockB.ChangeBlockColor(intTemp);

		statusTemp = blockA.status;
		blockA.status = blockB.status;
		blockB.status = statusTemp;

		bool boolTemp = blockA.releaseFlag;
		blockA.releaseFlag = blockB.releaseFlag;
		blockB.releaseFlag = boolTemp;

		intTemp = blockA.changeType;
		blockA.changeType = blockB.changeType;
		blockB.changeType = intTemp;

		vecTemp = blockA.blockPos;
		blockA.blockPos = blockB.blockPos;
		blockB.blockPos = vecTemp;

		vecTemp = blockA.transform.localScale;
		blockA.transform.localScale = blockB.transform.localScale;
		blockB.transform.localScale = vecTemp;

		intTemp = blockA.type;
		blockA.SetType(blockB.type);
		blockB.SetType(intTemp);
	}

	// ブロックの落ちとブロックの開放

	public bool judgeFlag{get; set;}

	/// <summary>
	/// Blocks that BlockReleaseAndCreate has set falling, each counted once. Judging waits for it
	/// to return to zero.
	/// </summary>
	public int fallTotal{get; set;}

	private void InitJudge()
	{
		judgeFlag = false;
		fallTotal = 0;
	}

	/// <summary>
	/// Moves at most one block toward an empty cell per frame. It first pulls a column down into an
	/// empty cell directly below a falling-type block, and otherwise slides a block diagonally into
	/// an empty cell below-right or below-left. Once falls and swaps settle, it runs Judge if a
	/// judge was requested.
	/// </summary>
	private void UpdateJudge()
	{
		int i;
		int j;
		Block block2 = null;
		bool releaseCreateFlag = false;

		for(i = 0; i < blockTotalX && !releaseCreateFlag; ++ i)
		{
			for(j = blockTotalY - 1; j >= 0; -- j)
			{
				if(blockAttributeList[blocks[j, i].type].fallFlag)
				{
					if(blocks[j, i].status == Block.Status.Wait && j < blockTotalY - 1)
					{
						block2 = blocks[j + 1, i];
						if(blockAttributeList[block2.type].emptyFlag && block2.status == Block.Status.Wait)
						{
							// Refilling the empty cell shifts the column above it down. It is done
							// once per frame, and releaseCreateFlag also stops the outer loop.
							BlockReleaseAndCreate(block2.indexX, block2.indexY);
							releaseCreateFlag = true;
							break;
						}
					}
				}
			}
		}

		// 斜め下が空いていたら滑り落とす
		if(!releaseCreateFlag)
		{
			Block fallBlock = null;
			for(i = 0; i < blockTotalX && fallBlock == null; ++ i)
			{
				for(j = blockTotalY - 1; j >= 0 && fallBlock == null; -- j)
				{
					if(blockAttributeList[blocks[j, i].type].fallFlag)
					{
						if(j < blockTotalY - 1)
						{
							if(i < blockTotalX - 1)
							{
								block2 = blocks[j + 1, i + 1];
								if(blockAttributeList[block2.type].emptyFlag && block2.status == Block.Status.Wait)
								{
									fallBlock = blocks[j, i];
									// Ends the inner loop through its fallBlock check, so block2
									// still holds the below-right cell that was found.
									continue;
								}
							}
							if(i > 0)
							{
								block2 = blocks[j + 1, i - 1];
								if(blockAttributeList[block2.type].emptyFlag && block2.status == Block.Status.Wait)
								{
									fallBlock = blocks[j, i];
								}
							}
						}
					}
				}
			}

			// block2 is the empty diagonal cell found with fallBlock. The swap moves the block's
			// content into it and animates the move with a linear ease.
			if(fallBlock != null && fallBlock.status == Block.Status.Wait && block2.status == Block.Status.Wait)
			{
				BlockSwap(fallBlock, block2);

				fallBlock.SwapStart(block2, true, iTween.EaseType.linear);
				block2.SwapStart(fallBlock, true, iTween.EaseType.linear);
			}
		}

		if(judgeFlag)
		{
			if(fallTotal == 0 && swapTotal == 0)
			{
				fallWaitTime = 0;
				judgeFlag = false;

				Judge();

				for(int i2 = 0; i2 < judgeTimingCallMethodList.Count; ++ i2)
				{
					judgeTimingCallMethodList[i2].Send();
				}
			}
			else
			{
				fallWaitTime += Time.deltaTime;
				// After 7 seconds of waiting the counters are cleared, so on the next frame Judge
				// can run even if some fall or swap never reported back.
				if(fallWaitTime > 7)
				{
					Debug.LogError("fallWaitTime > 7");
					fallTotal = 0;
					swapTotal = 0;
				}
			}
		}
	}

	/// <summary>
	/// Starts every auto-release block. Horizontal runs are only marked with xReleaseFlag, so the
	/// vertical pass can detect cells where two runs cross. The cells still marked are released at
	/// the end.
	/// </summary>
	private void Judge()
	{
		int sameTotal = 0;
		int colorType = 0;
		int i;
		int j;

		i = 0;
		while(i < blockTotalY)
		{
			j = 0;
			while(j < blockTotalX)
			{
				if(blockAttributeList[blocks[i, j].type].autoRelease)
				{
					blocks[i, j].ReleaseTweenStart();
				}
				++ j;
			}
			++ i;
		}

		// 横検査
		i = 0;
		while(i < blockTotalY)
		{
			j = 0;
			while(j < blockTotalX)
			{
				// sameTotal of 0 means no run is open, so the current cell starts a new one with
				// its colour.
				if(sameTotal == 0)
				{
					colorType = blocks[i, j].blockColor;
				}

				if(blocks[i, j].blockColor == colorType && blocks[i, j].status == Block.Status.Wait && blockAttributeList[blocks[i, j].type].sameCheckFlag)
				{
					sameTotal ++;
				}
				else
				{
					// The run ends before column j. Example: five matches in columns 4 to 8 reach
					// the end of the row with j at 9, and BlockReleaseStartX walks cells x-i-1,
					// that is 8 down to 4.
					BlockReleaseStartX(j, i, sameTotal);
					// The breaking cell opens a new run of 1 only if its type can match; otherwise
					// counting restarts from 0.
					sameTotal = blockAttributeList[blocks[i, j].type].sameCheckFlag ? 1 : 0;
					colorType = blocks[i, j].blockColor;
				}
				j ++;
			}
			BlockReleaseStartX(j, i, sameTotal);
			sameTotal = 0;
			++ i;
		}

		// 縦検査
		j = 0;
		while(j < blockTotalX)
		{
			i = 0;
			while(i < blockTotalY)
			{
				if(sameTotal == 0)
				{
					colorType = blocks[i, j].blockColor;
				}

				if(blocks[i, j].blockColor == colorType && blocks[i, j].status == Block.Status.Wait && blockAttributeList[blocks[i, j].type].sameCheckFlag)
				{
					sameTotal ++;
				}
				else
				{
					BlockReleaseStartY(j, i, sameTotal);
					sameTotal = blockAttributeList[blocks[i, j].type].sameCheckFlag ? 1 : 0;
					colorType = blocks[i, j].blockColor;
				}
				i ++;
			}
			BlockReleaseStartY(j, i, sameTotal);
			sameTotal = 0;
			++ j;
		}

		// Horizontal-run cells still marked after the vertical pass are released now, and every
		// mark is cleared for the next judge.
		for(i = 0; i < blockTotalY; ++ i)
		{
			for(j = 0; j < blockTotalX; ++ j)
			{
				if(blocks[i, j].xReleaseFlag)
				{
					blocks[i, j].ReleaseTweenStart();
				}
				blocks[i, j].xReleaseFlag = false;
			}
		}

		judgeFlag = false;
	}

	// ブロックをそろえた場合

	private void BlockReleaseStartX(int x, int y, int same)
	{
		bool specialReleaseFlag = false;
		if(same >= blockReleaseCount)
		{
			for(int i = 0; i < same; ++ i)
			{
				bool typeChangeFlag = false;
				for(int j = 0; j < blockAttributeList.Count; ++ j)
				{
					if(blockAttributeList[j].specialCreateSameX <= same && specialReleaseFlag == false)
					{
						// The cell test does not depend on j, so a cell that is not chosen loops
						// through all attributes without effect.
						if((swapBlockPrev != null && blocks[y, x-i-1].indexX == swapBlockPrev.indexX && blocks[y, x-i-1].indexY == swapBlockPrev.indexY) || (blocks[y, x-i-1].indexX == catchBlockPrev.indexX && blocks[y, x-i-1].indexY == catchBlockPrev.indexY) || i == same - 1)
						{
							blocks[y, x-i-1].TypeChangeTweenStart(j);
							specialReleaseFlag = true;
							typeChangeFlag = true;
							break;
						}
					}
				}
				if(!typeChangeFlag)
				{
					blocks[y, x-i-1].xReleaseFlag = true;
				}
			}
		}
	}

	/// <summary>
	/// The same walk for a vertical run ending just above row y, using specialCreateSameY, with one
	/// addition. A cell already marked by a horizontal run becomes the first specialCreateCross
	/// type reached in the attribute order, even after another cell of the run has changed. The
	/// other cells are released at once instead of deferred.
	/// </summary>
	private void BlockReleaseStartY(int x, int y, int same)
	{
		bool specialReleaseFlag = false;
		if(same >= blockReleaseCount)
		{
			for(int i = 0; i < same; ++ i)
			{
				bool typeChangeFlag = false;
				for(int j = 0; j < blockAttributeList.Count; ++ j)
				{
					if(blockAttributeList[j].specialCreateSameY <= same && specialReleaseFlag == false)
					{
						if((swapBlockPrev != null && blocks[y-i-1, x].indexX == swapBlockPrev.indexX && blocks[y-i-1, x].indexY == swapBlockPrev.indexY) || (blocks[y-i-1, x].indexX == catchBlockPrev.indexX && blocks[y-i-1, x].indexY == catchBlockPrev.indexY) || i == same - 1)
						{
							blocks[y-i-1, x].TypeChangeTweenStart(j);
							specialReleaseFlag = true;
							typeChangeFlag = true;
							break;
						}
					}
					if(blockAttributeList[j].specialCreateCross == true && blocks[y-i-1, x].xReleaseFlag == true)
					{
						blocks[y-i-1, x].TypeChangeTweenStart(j);
						specialReleaseFlag = true;
						typeChangeFlag = true;
						break;
					}
				}
				if(!typeChangeFlag)
				{
					blocks[y-i-1, x].ReleaseTweenStart();
				}
			}
		}
	}

	/// <summary>
	/// True while a release is in progress; SwapJudge will not start a swap meanwhile.
	/// ReleaseFinish clears it.
	/// </summary>
	public bool releaseFlag{get; set;}

	/// <summary>
	/// releaseTotal counts the releases started and releaseFinish those completed.
	/// UpdateBlockRelease finishes the batch when they meet.
	/// </summary>
	public int releaseFinish{get; set;}

	public int releaseTotal{get; set;}

	private void InitBlockRelease()
	{
		releaseFlag = false;
		releaseFinish = 0;
		releaseTotal = 0;
	}

	private float releaseWaitTime = 0;

	/// <summary>
	/// Finishes a batch of releases once no swap is animating and every started release has
	/// completed. If 3 seconds pass first, completion is forced. Each finished batch is one step of
	/// the combo.
	/// </summary>
	private void UpdateBlockRelease()
	{
		if(swapTotal == 0 && releaseTotal > 0)
		{
			if(releaseFinish >= releaseTotal)
			{
				releaseWaitTime = 0;
				comboCount ++;
				ReleaseFinish();
			}
			else
			{
				releaseWaitTime += Time.deltaTime;
				if(releaseWaitTime > 3f)
				{
					releaseFinish = releaseTotal;
				}
			}
		}
	}

	/// <summary>
	/// Completes a release batch. It releases hinder types next to released blocks, plays effects,
	/// marks empty cells, then refills each column from the bottom up. Last it sends callbacks,
	/// plays the release sound and requests a new judge.
	/// </summary>
	private void ReleaseFinish()
	{
		int i;
		int j;
		for(i = 0; i < blockTotalX; ++ i)
		{
			for(j = 0; j < blockTotalY; ++ j)
			{
				if(blockAttributeList[blocks[j, i].type].sideReleaseFlag)
				{
					// Only a non-side-release neighbour counts, so one released block releases its
					// adjacent hinders, but a hinder released in this pass does not pass the
					// release on to other hinders.
					if(j > 0 && blocks[j-1, i].releaseFlag && !blockAttributeList[blocks[j-1, i].type].sideReleaseFlag
						|| (j < blockTotalY - 1 && blocks[j+1, i].releaseFlag && !blockAttributeList[blocks[j+1, i].type].sideReleaseFlag)
						|| (i > 0 && blocks[j, i-1].releaseFlag && !blockAttributeList[blocks[j, i-1].type].sideReleaseFlag)
						|| (i < blockTotalX - 1 && blocks[j, i+1].releaseFlag && !blockAttributeList[blocks[j, i+1].type].sideReleaseFlag))
					{
						blocks[j, i].releaseFlag = true;
					}
				}
			}
		}

		for(i = 0; i < blockTotalX; ++ i)
		{
			for(j = 0; j < blockTotalY; ++ j)
			{
				if(blocks[j, i].releaseFlag)
				{
					// ブロックが消えたときのエフェクト
					if(blockAttributeList[blocks[j, i].type].particleMaterialList.Count > 0)
					{
						// The particle material is chosen by blockColor, kept within particleMaterialList
						// for types with fewer entries (the same-colour blocks have one).
						blocks[j, i].particle.renderer.material = blockAttributeList[blocks[j, i].type].particleMaterialList[Mathf.Min(blocks[j, i].blockColor, blockAttributeList[blocks[j, i].type].particleMaterialList.Count - 1)];
						blocks[j, i].particle.Play();
					}

					// プレート爆発エフェクト
					if(blockAttributeList[blocks[j, i].type].explosionMaterial != null)
					{
						blocks[j, i].plateExplosion.renderer.material = blockAttributeList[blocks[j, i].type].explosionMaterial;
						blocks[j, i].plateExplosion.Play();
					}
				}
			}
		}

		for(i = 0; i < blockTotalX; ++ i)
		{
			for(j = 0; j < blockTotalY; ++ j)
			{
				// Empty cells are flagged so the refill below pulls blocks into them like released
				// cells.
				if(blockAttributeList[blocks[j, i].type].emptyFlag)
				{
					blocks[j, i].releaseFlag = true;
				}
			}
		}

		for(i = 0; i < blockTotalX; ++ i)
		{
			// Bottom-up order matters: refilling a cell shifts the blocks above down, and
			// BlockSwap carries their release flags with them. The do-while repeats until the cell
			// no longer holds a flagged block, so stacked flagged blocks are all handled at the
			// lower cell.
			for(j = blockTotalY - 1; j >= 0; -- j)
			{
				if(blocks[j, i].releaseFlag)
				{
					do
					{
						// The released block's type is taken before the cell is refilled.
						int releasedType = blocks[j, i].type;
						BlockReleaseAndCreate(i, j);
						for(int k = 0; k < blockAttributeList[releasedType].releaseFinishMethodList.Count; ++ k)
						{
							blockAttributeList[releasedType].releaseFinishMethodList[k].Send();
						}
					}
					while(blocks[j, i].releaseFlag);
				}
			}
		}

		for(int i2 = 0; i2 < blockReleaseFuncs.Count; ++ i2)
		{
			blockReleaseFuncs[i2]();
		}

		if(Block.muteFlag == false)
		{
			// Pitch rises 0.1 per combo step and stops at 1.3: the first step plays at 0.8 and the
			// sixth onward at 1.3.
			releaseSound.pitch = 0.7f + 0.1f * comboCount;
			if(releaseSound.pitch > 1.3f)
			{
				releaseSound.pitch = 1.3f;
			}
			releaseSound.PlayDelayed(0.1f);
		}

		releaseFinish = 0;
		releaseTotal = 0;
		releaseFlag = false;

		// Sends the refilled board back through UpdateJudge, which judges once falls and swaps
		// have settled, so new matches chain into the combo.
		judgeFlag = true;
	}

	// ブロック開放と再作成

	public void BlockReleaseAndCreate(int idxX, int idxY)
	{
		// A pending changeType is a type change queued on the cell; it takes precedence and the
		// stored value resets to Normal, so Normal also means none pending.
		if(blocks[idxY, idxX].changeType != (int)Type.Normal)
		{
			blocks[idxY, idxX].releaseFlag = false;
			blocks[idxY, idxX].sprite.transform.localEulerAngles = Vector3.zero;
			blocks[idxY, idxX].sprite.transform.localScale = Vector3.one;
			blocks[idxY, idxX].SetType(blocks[idxY, idxX].changeType);
			blocks[idxY, idxX].changeType = (int)Type.Normal;
			return;
		}

		// For example Bomb becomes AutoReleaseBomb, Hinder2 becomes Hinder and Lock becomes
		// Normal. The cell stays filled and nothing falls.
		if(blockAttributeList[blocks[idxY, idxX].type].releaseChangeType != -1)
		{
			blocks[idxY, idxX].releaseFlag = false;
			blocks[idxY, idxX].sprite.transform.localEulerAngles = Vector3.zero;
			blocks[idxY, idxX].sprite.transform.localScale = Vector3.one;
			blocks[idxY, idxX].SetType(blockAttributeList[blocks[idxY, idxX].type].releaseChangeType);
			return;
		}

		Vector3 v;
		Block block2;
		Block block = blocks[idxY, idxX];

		// 開放した部分より上のブロックを下にずらしていく
		for(int i = idxY - 1; i >= 0; -- i)
		{
			block2 = blocks[i, idxX];
			// 次の部分が貫通系だったらスキップ
			if(blockAttributeList[block2.type].throughFlag)
			{
				block2.releaseFlag = false;
				continue;
			}
			// 次の部分が空気系だったらそこまで
			if(!blockAttributeList[block2.type].fallFlag)
			{
				// A fixed block above stops the pull, so the gap becomes Empty. UpdateJudge later
				// fills it by a diagonal slide or a refill.
				block.SetType((int)Type.Empty);

				block.releaseFlag = false;
				block.sprite.transform.localEulerAngles = Vector3.zero;
				block.sprite.transform.localPosition = block2.blockPos;
				block.sprite.transform.localScale = Vector3.one;

				return;
			}

			// ブロック入れ替え
			BlockSwap(block, block2);

			// Counted only if the block was idle, so a block moved again while still falling adds
			// to fallTotal once.
			if(block.status == Block.Status.Wait)
			{
				++fallTotal;
			}
			block.status = Block.Status.Fall;
			// Raises the sprite by the cells it drops so it starts at its old spot. If one Hide
			// cell lies between, indexY - i is 2 and the offset is 2*blockOffsetY.
			block.blockPosY += this.blockOffsetY * (block.indexY - i);
			block.sprite.transform.localEulerAngles = Vector3.zero;
			block.sprite.transform.localScale = Vector3.one;
			block.sprite.transform.localPosition = block.blockPos;

			// 影スプライトの位置調整
			v = block.hideSprite.transform.localPosition;
			v = block.blockPos;
			v.z -= 2;
			block.hideSprite.transform.localPosition = v;

			block = block2;
		}

		// 開放したブロックを作る
		if(block.status == Block.Status.Wait)
		{
			fallTotal ++;
		}

		block.ChangeBlockColor(Random.Range(0, blockColorTotal));
		block.TypeRandom();

		if(debugCreateType != Type.Normal)
		{
			block.SetType((int)debugCreateType);
			debugCreateType = Type.Normal;
		}

		block.status = Block.Status.Fall;
		block.releaseFlag = false;
		// New blocks start one row plus blockCreateHeight above the cell.
		block.blockPosY += this.blockOffsetY + this.blockCreateHeight;
		block.sprite.transform.localEulerAngles = Vector3.zero;
		block.sprite.transform.localPosition = block.blockPos;
		block.sprite.transform.localScale = Vector3.one;

		// 影スプライトの位置調整
		v = block.hideSprite.transform.localPosition;
		v = block.blockPos;
		v.z -= 2;
		block.hideSprite.transform.localPosition = v;

		// クリアブロック作成
		if(clearBlockExist < clearBlockExistMax)
		{
			List<int> createTypes = new List<int>();
			if(clearBlockATotal > clearBlockAExist)
			{
				createTypes.Add(0);
			}
			if(clearBlockBTotal > clearBlockBExist)
			{
				createTypes.Add(1);
			}
			if(clearBlockCTotal > clearBlockCExist)
			{
				createTypes.Add(2);
			}
			if(createTypes.Count > 0)
			{
				int createClearType = createTypes[Random.Range(0, createTypes.Count)];
				block.ChangeBlockColor(createClearType);
				block.SetType((int)Type.Clear);
				switch(createClearType)
				{
					case 0:
						clearBlockAExist ++;
						break;
					case 1:
						clearBlockBExist ++;
						break;
					case 2:
						clearBlockCExist ++;
						break;
				}
				clearBlockExist ++;
			}
		}
	}

	// コンボ

	public int comboCount{get; set;}

	private void InitCombo()
	{
		comboCount = 0;
	}

	/// <summary>
	/// A combo ends only when the board is fully idle, with no falls, releases or swaps in
	/// progress; the finish callbacks are sent once and the count restarts at 0.
	/// </summary>
	private void UpdateCombo()
	{
		if(comboCount > 0 && fallTotal == 0 && releaseTotal == 0 && swapTotal == 0)
		{
			comboCount = 0;

			for(int i = 0; i < comboFinishCallMethodList.Count; ++ i)
			{
				comboFinishCallMethodList[i].Send();
			}
		}
	}

	private void InitHint()
	{
		if(hintBlockA != null)
		{
			hintBlockA.sprite.transform.localScale = Vector3.one;
			hintBlockB.sprite.transform.localScale = Vector3.one;
			hintBlockA = null;
			hintBlockB = null;
		}
		if(hintMark.gameObject.activeSelf)
		{
			hintMark.gameObject.SetActive(false);
		}
		hintTimer = 0;
	}

	/// <summary>
	/// When the board has settled, scans once for a swap that would work. If one exists it picks a
	/// random one as the hint. If none exists it plays every block's particle and re-rolls colours
	/// with CreateBlocks. After hintTime idle seconds the hint pair pulses with a mark between
	/// them. Any movement hides the hint and resets the scan.
	/// </summary>
	private void UpdateHint()
	{
		if(fallTotal == 0 && releaseTotal == 0 && swapTotal == 0)
		{
			if(cantSameCheckFlag)
			{
				bool hintFlag = false;
				for(int j = 1; j < blockTotalY; ++ j)
				{
					for(int i = 0; i < blockTotalX; ++ i)
					{
						// SwapSuccess exchanges and restores each pair, so the scan leaves the
						// board as it was.
						if(SwapSuccess(blocks[j, i], blocks[j-1, i]))
						{
							hintBlockAList.Add(blocks[j, i]);
							hintBlockBList.Add(blocks[j-1, i]);
							hintFlag = true;
						}
					}
				}
				for(int i = 0; i < blockTotalY; ++ i)
				{
					for(int j = 1; j < blockTotalX; ++ j)
					{
						if(SwapSuccess(blocks[i, j], blocks[i, j-1]))
						{
							hintBlockAList.Add(blocks[i, j]);
							hintBlockBList.Add(blocks[i, j-1]);
							hintFlag = true;
						}
					}
				}
				if(hintFlag)
				{
					int idx = Random.Range(0, hintBlockAList.Count);
					hintBlockA = hintBlockAList[idx];
					hintBlockB = hintBlockBList[idx];
					hintBlockAList.Clear();
					hintBlockBList.Clear();
				}
				else
				{
					for(int i = 0; i < blockTotalY; ++ i)
					{
						for(int j = 0; j < blockTotalX; ++ j)
						{
							blocks[i, j].particle.Play();
						}
					}

					// firstCreate is already false, so this keeps types and positions and re-rolls
					// only the colours, each still kept from forming a ready-made run.
					CreateBlocks();
				}
				cantSameCheckFlag = false;
			}

			if(hintBlockA != null)
			{
				hintTimer += Time.deltaTime;
				if(hintTimer >= hintTime)
				{
					if(!hintMark.gameObject.activeSelf)
					{
						hintMark.gameObject.SetActive(true);

						Vector3 v = hintMark.transform.localPosition;
						v = (hintBlockA.transform.localPosition + hintBlockB.transform.localPosition) / 2;
						v.z += -10;
						hintMark.transform.localPosition = v;
						// A vertical pair (same column) leaves the mark unrotated; a horizontal
						// pair turns it 90 degrees.
						hintMark.transform.localEulerAngles = hintBlockA.indexX - hintBlockB.indexX == 0 ? Vector3.zero : Vector3.forward * 90;
					}

					float catchMultiply = Mathf.Sin(catchCurve);
					hintBlockA.sprite.transform.localScale = Vector3.one * (1 + catchMultiply * 0.25f);
					hintBlockB.sprite.transform.localScale = Vector3.one * (1 + catchMultiply * 0.25f);
					// The mark's alpha follows the same sine as the pulse, ranging from 0 to 1.
					hintMark.color = new Color(1, 1, 1, 0.5f + catchMultiply * 0.5f);
				}
			}
		}
		else
		{
			cantSameCheckFlag = true;
			hintTimer = 0;
			if(hintBlockA != null)
			{
				hintBlockA.sprite.transform.localScale = Vector3.one;
				hintBlockB.sprite.transform.localScale = Vector3.one;
				hintBlockA = null;
				hintBlockB = null;
				if(hintMark.gameObject.activeSelf)
				{
					hintMark.gameObject.SetActive(false);
				}
			}
		}
	}

	private void InitStop()
	{
		stopFlag = false;
	}
}
