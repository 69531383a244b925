/*
 * A board cell: it holds a type, colour, plate and status, tweens its sprite for swaps and
 * releases, and moves it down in Update while falling. Swaps run SwapStart, SwapMove, then
 * SwapReturn on failure, then SwapEnd, each step reached through iTween's oncomplete message by
 * name. Releases run ReleaseTweenStart or TypeChangeTweenStart, then ReleaseStart, then ReleaseEnd
 * once the shrink tween ends. Every phase raises a counter on blockManager (swapTotal,
 * releaseTotal, fallTotal) when it begins and lowers it or adds to releaseFinish when it ends.
 * Finished swaps and landings set judgeFlag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// ブロック（盤面の1マス）
// 中身（タイプ・色・状態）は BlockManager.BlockSwap で入れ替わるが、indexX/indexY とプレートはマスに残る
public class Block : MonoBehaviour
{
	// trueの間は音を鳴らさない
	public static bool muteFlag;

	public tk2dSprite sprite;
	// スプライトの手前(z-2)に出す、タイプの onSpriteName
	public tk2dSprite hideSprite;
	public ParticleSystem particle;
	public ParticleSystem plateExplosion;
	public BlockManager blockManager;

	/// <summary>
	/// Column of the cell. blockManager.blocks is indexed [row, column], that is [indexY, indexX],
	/// as ReleaseArea reads it.
	/// </summary>
	[HideInInspector]
	public int indexX;
	[HideInInspector]
	public int indexY;
	[HideInInspector]
	public int type;
	// 開放の代わりに変わるタイプ。Normalなら何もない
	[HideInInspector]
	public int changeType;
	[HideInInspector]
	public int blockColor;
	[HideInInspector]
	public bool releaseFlag;
	[HideInInspector]
	public bool xReleaseFlag;
	[HideInInspector]
	public Status status;
	// マスからのスプライトのずれ
	[HideInInspector]
	public Vector3 blockPos;

	public float blockPosY
	{
		get { return blockPos.y; }
		set { blockPos.y = value; }
	}

	// プレートの残り回数
	public int plateLife { get; private set; }

	/// <summary>
	/// Kept from SwapStart for the iTween callbacks SwapReturn and SwapEnd, which take no
	/// arguments.
	/// </summary>
	private Block swapPartner;
	private bool swapSuccess;
	private iTween.EaseType swapEaseType;
	/// <summary>
	/// Gains gravity × deltaTime each falling frame and is reset to 0 on landing.
	/// </summary>
	private float fallSpeed;

	/// <summary>
	/// Swap lasts from SwapStart to SwapEnd. While the status is Fall, Update moves the sprite, and
	/// Update sets Wait again on landing.
	/// </summary>
	public enum Status
	{
		Wait,
		Swap,
		Fall,
	}

	// ブロックのタイプごとの設定。既定値のままなら通常ブロック
	[System.Serializable]
	public class Attribute
	{
		// 色ごとのスプライト名
		public List<string> spriteNames = new List<string>();
		public string onSpriteName = string.Empty;
		public List<Material> particleMaterialList = new List<Material>();
		// 特殊ブロックが効果を出すときのパーティクル
		public List<Material> bonusParticleMaterialList = new List<Material>();
		public Material explosionMaterial;

		// この数以上そろったとき作られる（横、縦）
		public int specialCreateSameX = int.MaxValue;
		public int specialCreateSameY = int.MaxValue;
		// 横と縦の列が交わったマスに作られる
		public bool specialCreateCross;
		// autoCreateProbability ％の確率で新しいブロックがこのタイプになる
		public int autoCreateProbability;

		public bool sameCheckFlag = true;
		public bool fallFlag = true;
		public bool swapPossible = true;
		public bool releasePossible = true;
		// 開放されたとき、消えずにこのタイプになる。-1なら消える
		public int releaseChangeType = -1;
		public bool autoRelease;
		public bool lineXReleaseFlag;
		public bool lineYReleaseFlag;
		public bool nineReleaseFlag;
		public bool sameColorReleaseFlag;
		public bool sideReleaseFlag;
		public bool clearBlockFlag;
		public bool emptyFlag;
		public bool throughFlag;
		public List<CallMethod> releaseFinishMethodList = new List<CallMethod>();

		// スワップ相手のタイプ: 列ができなくてもスワップできる / スワップ後の特殊消し
		public List<int> swapPossibleTypeList = new List<int>();
		public List<int> swapReleaseTypeSameColorList = new List<int>();
		public List<int> swapReleaseTypeSameColorLineReleaseList = new List<int>();
		public List<int> swapReleaseTypeDoubleSameColorReleaseList = new List<int>();
		public List<int> swapReleaseTypeAllReleaseList = new List<int>();
		public List<int> swapReleaseTypeNineCrossReleaseList = new List<int>();
		public List<int> swapReleaseTypeNineBombList = new List<int>();
		public List<int> swapReleaseTypeCrossReleaseList = new List<int>();
	}

	/// <summary>
	/// Read again from the list on every use, so it always follows the current type after SetType.
	/// </summary>
	private Attribute attribute
	{
		get { return blockManager.blockAttributeList[type]; }
	}

	public void SetType(int type)
	{
		this.type = type;
		UpdateSprite();
	}

	public void ChangeBlockColor(int color)
	{
		blockColor = color;
		UpdateSprite();
	}

	// 色のスプライト（名前が足りなければ最後のもの、なければ表示なし）と、手前の onSpriteName
	private void UpdateSprite()
	{
		List<string> names = attribute.spriteNames;
		// Example: colour 3 with two sprite names clamps to names[1].
		sprite.SetSprite(names.Count == 0 ? string.Empty : names[Mathf.Min(blockColor, names.Count - 1)]);
		hideSprite.SetSprite(attribute.onSpriteName);
	}

	public void SetPlateLife(int life)
	{
		plateLife = life;
	}

	// 通常ブロックか、autoCreateProbability ％の確率でそれを持つタイプ
	public void TypeRandom()
	{
		// Each type with a positive chance gets its own roll, and the last type that passes wins.
		// If types 3 and 5 both pass, the block becomes type 5. Range(0, 100) gives 0 to 99, so a
		// chance of 100 always passes.
		int newType = (int)BlockManager.Type.Normal;
		for(int i = 0; i < blockManager.blockAttributeList.Count; ++ i)
		{
			if(blockManager.blockAttributeList[i].autoCreateProbability > 0 && Random.Range(0, 100) < blockManager.blockAttributeList[i].autoCreateProbability)
			{
				newType = i;
			}
		}
		SetType(newType);
	}

	// ブロックスワップ

	public void SwapStart(Block partner, bool success)
	{
		SwapStart(partner, success, iTween.EaseType.easeOutQuad);
	}

	/// <summary>
	/// 成功なら中身は入れ替え済みなので、スプライトは相手のマスから戻る。失敗なら相手のマスまで行って戻る。
	/// </summary>
	public void SwapStart(Block partner, bool success, iTween.EaseType easeType)
	{
		status = Status.Swap;
		swapPartner = partner;
		swapSuccess = success;
		swapEaseType = easeType;
		// SwapEnd lowers this again. Scene.AtRest waits for it to reach 0.
		++ blockManager.swapTotal;

		// Grid step times the cell difference. Rows grow downward, so y is negated: a partner one
		// column right gives (blockOffsetX, 0, 0), and one row below gives (0, -blockOffsetY, 0).
		Vector3 partnerPos = new Vector3(blockManager.blockOffsetX * (partner.indexX - indexX), blockManager.blockOffsetY * (indexY - partner.indexY), 0);
		if(success)
		{
			// The sprite jumps to the partner's cell and tweens home, so it looks as if the
			// contents slid across.
			sprite.transform.localPosition = partnerPos;
			SwapMove(blockPos, "SwapEnd");
		}
		else
		{
			SwapMove(partnerPos, "SwapReturn");
		}
	}

	private void SwapMove(Vector3 position, string oncomplete)
	{
		Hashtable args = new Hashtable();
		args.Add("position", position);
		args.Add("islocal", true);
		args.Add("easetype", swapEaseType);
		args.Add("time", blockManager.swapTime);
		// The callback is sent by name to this block's object, not to the sprite child the tween
		// moves, so the private SwapReturn and SwapEnd receive it.
		args.Add("oncompletetarget", gameObject);
		args.Add("oncomplete", oncomplete);
		iTween.MoveTo(sprite.gameObject, args);
	}

	private void SwapReturn()
	{
		SwapMove(blockPos, "SwapEnd");
	}

	private void SwapEnd()
	{
		status = Status.Wait;
		-- blockManager.swapTotal;
		if(swapSuccess)
		{
			blockManager.judgeFlag = true;
			// 後に終わった方が、組み合わせの特殊消しを一度だけ行う
			if(swapPartner.status != Status.Swap && !SwapRelease(this, swapPartner))
			{
				SwapRelease(swapPartner, this);
			}
		}
	}

	// a のタイプの組み合わせリストに b のタイプがあれば、その特殊消しを行う
	private static bool SwapRelease(Block a, Block b)
	{
		Attribute attribute = a.attribute;
		int x = a.indexX;
		int y = a.indexY;
		if(attribute.swapReleaseTypeSameColorList.Contains(b.type))
		{
			a.ReleaseTweenStart();
			a.ReleaseColor(b.blockColor, false);
		}
		else if(attribute.swapReleaseTypeSameColorLineReleaseList.Contains(b.type))
		{
			a.ReleaseTweenStart();
			a.ReleaseColor(b.blockColor, true);
		}
		else if(attribute.swapReleaseTypeDoubleSameColorReleaseList.Contains(b.type))
		{
			int colorTotal = a.blockManager.blockColorTotal;
			a.ReleaseTweenStart();
			a.ReleaseColor(b.blockColor, false);
			// The second colour differs from b's colour whenever there are at least two colours.
			// With 5 colours, b colour 3 and a roll of 4, it is (3 + 4) % 5 = 2.
			a.ReleaseColor((b.blockColor + Random.Range(1, colorTotal)) % colorTotal, false);
		}
		else if(attribute.swapReleaseTypeAllReleaseList.Contains(b.type))
		{
			// int.MaxValue is clipped by ReleaseArea, so this covers the whole board.
			a.ReleaseArea(0, 0, int.MaxValue, int.MaxValue);
		}
		else if(attribute.swapReleaseTypeNineCrossReleaseList.Contains(b.type))
		{
			// Three full rows and three full columns centred on a.
			a.ReleaseArea(0, y - 1, int.MaxValue, y + 1);
			a.ReleaseArea(x - 1, 0, x + 1, int.MaxValue);
		}
		else if(attribute.swapReleaseTypeNineBombList.Contains(b.type))
		{
			// A 5×5 square centred on a, clipped at the edges.
			a.ReleaseArea(x - 2, y - 2, x + 2, y + 2);
		}
		else if(attribute.swapReleaseTypeCrossReleaseList.Contains(b.type))
		{
			a.ReleaseArea(0, y, int.MaxValue, y);
			a.ReleaseArea(x, 0, x, int.MaxValue);
		}
		else
		{
			return false;
		}
		return true;
	}

	// ブロックの開放

	/// <summary>
	/// 特殊ブロックの効果はほかのブロックの ReleaseTweenStart を通じて連鎖する。下のプレートは1回減る。
	/// </summary>
	public void ReleaseTweenStart()
	{
		Attribute attribute = this.attribute;
		// The flag means each block releases once per wave, so chains end. For example, if A
		// clears a row that hits B and B clears a column that hits A, A returns here.
		if(releaseFlag || !attribute.releasePossible)
		{
			return;
		}
		// ReleaseStart sets releaseFlag before the effects spread, so neighbours that reach back
		// to this block stop at the guard.
		ReleaseStart();

		if(attribute.bonusParticleMaterialList.Count > 0)
		{
			particle.renderer.material = attribute.bonusParticleMaterialList[Mathf.Min(blockColor, attribute.bonusParticleMaterialList.Count - 1)];
			particle.Play();
		}
		if(attribute.lineXReleaseFlag)
		{
			ReleaseArea(0, indexY, int.MaxValue, indexY);
		}
		if(attribute.lineYReleaseFlag)
		{
			ReleaseArea(indexX, 0, indexX, int.MaxValue);
		}
		if(attribute.nineReleaseFlag)
		{
			ReleaseArea(indexX - 1, indexY - 1, indexX + 1, indexY + 1);
		}
		if(attribute.sameColorReleaseFlag)
		{
			ReleaseColor(blockColor, false);
		}

		// Life drops by one for each release of this cell, and plateTotal falls only at zero. A
		// plate with life 2 needs two releases.
		if(plateLife > 0)
		{
			-- plateLife;
			plateExplosion.renderer.material = blockManager.plateExplosionMaterial;
			plateExplosion.Play();
			if(plateLife == 0)
			{
				-- blockManager.plateTotal;
			}
		}
	}

	// 開放の代わりに、BlockReleaseAndCreate でタイプ t に変わる
	public void TypeChangeTweenStart(int t)
	{
		changeType = t;
		// changeType is stored even when a release has already started, but ReleaseStart runs only
		// once, so the counters aren't raised twice.
		if(!releaseFlag)
		{
			ReleaseStart();
		}
	}

	// 開放の波に加わり、スプライトが縮み終わったら releaseFinish を数える
	private void ReleaseStart()
	{
		releaseFlag = true;
		blockManager.releaseFlag = true;
		// Compared against releaseFinish, which ReleaseEnd raises when the shrink tween ends.
		++ blockManager.releaseTotal;

		Hashtable args = new Hashtable();
		args.Add("scale", Vector3.zero);
		args.Add("islocal", true);
		args.Add("easetype", iTween.EaseType.easeInBack);
		args.Add("time", blockManager.blockReleaseTime);
		args.Add("oncompletetarget", gameObject);
		args.Add("oncomplete", "ReleaseEnd");
		iTween.ScaleTo(sprite.gameObject, args);
	}

	private void ReleaseEnd()
	{
		++ blockManager.releaseFinish;
	}

	// 範囲内（盤面の外は切り捨て）のブロックを開放
	private void ReleaseArea(int left, int top, int right, int bottom)
	{
		// The bounds are clamped to the board. With x = 0, x - 2 starts at column 0, and
		// int.MaxValue stops at blockTotalX - 1.
		for(int i = Mathf.Max(top, 0); i <= Mathf.Min(bottom, blockManager.blockTotalY - 1); ++ i)
		{
			for(int j = Mathf.Max(left, 0); j <= Mathf.Min(right, blockManager.blockTotalX - 1); ++ j)
			{
				blockManager.blocks[i, j].ReleaseTweenStart();
			}
		}
	}

	// 色でそろうブロックのうち、その色のものをすべて開放（lineChange なら横か縦の自動ラインブロックに変える）
	private void ReleaseColor(int color, bool lineChange)
	{
		foreach(Block block in blockManager.blocks)
		{
			// Blocks whose type doesn't match by colour are skipped. With lineChange, each block
			// picks X or Y with its own coin flip.
			if(block.blockColor == color && blockManager.blockAttributeList[block.type].sameCheckFlag)
			{
				if(lineChange)
				{
					block.TypeChangeTweenStart((int)(Random.Range(0, 2) == 0 ? BlockManager.Type.AutoReleaseLineXRelease : BlockManager.Type.AutoReleaseLineYRelease));
				}
				else
				{
					block.ReleaseTweenStart();
				}
			}
		}
	}

	// 落下

	private void Update()
	{
		if(status == Status.Fall)
		{
			// Speed is updated before position. On landing the sprite snaps to its cell, fallTotal
			// drops and judgeFlag asks for a new match check.
			fallSpeed += blockManager.gravity * Time.deltaTime;
			blockPos.y += fallSpeed * Time.deltaTime;
			if(blockPos.y <= 0)
			{
				blockPos = Vector3.zero;
				fallSpeed = 0;
				status = Status.Wait;
				-- blockManager.fallTotal;
				blockManager.judgeFlag = true;
				if(!muteFlag)
				{
					blockManager.fallFinishSound.Play();
				}
			}
			sprite.transform.localPosition = blockPos;
		}

		// クリアブロックは最下段で止まったら盤面から出る
		if(attribute.clearBlockFlag && status == Status.Wait && !releaseFlag && indexY == blockManager.blockTotalY - 1)
		{
			ReleaseStart();
			-- blockManager.clearBlockExist;
		}

		// Every frame, hideSprite follows the sprite's position 2 units nearer in z, so it stays
		// in front during swaps and falls.
		Vector3 v = sprite.transform.localPosition;
		v.z -= 2;
		hideSprite.transform.localPosition = v;
	}
}
