// The game scene, built in code as the scene file would build it, with the host's part of the
// engine: frames, pointer input and what the screen would show. The example and the tests use it.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cross.Android.Ad;
using UnityEngine;

public class Scene
{
	/// <summary>
	/// One fixed step, for Frame and Wait, of 1/60 s.
	/// </summary>
	public const float FrameTime = 1f / 60;
	// Type letters by BlockManager.Type: Normal is blank.
	const string TypeLetters = " SsBbXYxyCcTKHW.L*#";

	public readonly Camera camera;
	public readonly BlockManager board;
	public readonly TimeGauge gauge;
	public readonly MessageWindow messageWindow;
	public readonly AdController adController;

	/// <summary>
	/// Engine.Clear drops scripts from any earlier Scene, so frames drive only this one. Fields are
	/// wired by hand here, and Awake and Start run on the first Frame.
	/// </summary>
	public Scene()
	{
		Engine.Clear();
		camera = new GameObject("Camera").AddComponent<Camera>();
		// The camera puts its own position at screen centre, so world (40, -40) maps to screen
		// (240, 400).
		camera.transform.localPosition = new Vector3(40, -40, -100);

		GameObject boardObject = new GameObject("BlockManager");
		board = boardObject.AddComponent<BlockManager>();
		board.eyeCamera = camera;
		// One material for each sprite name.
		board.particleMaterials = Enumerable.Range(0, board.spriteNames.Count).Select(i => new Material()).ToList();
		board.sameColorReleaseParticeMaterial = new Material();
		board.plateExplosionMaterial = new Material();
		board.hinderExplosionMaterial = new Material();
		board.hinder2ExplosionMaterial = new Material();
		board.lockExplosionMaterial = new Material();
		board.addTimeBlockProbability = 5;
		board.releaseSound = Child(boardObject, "ReleaseSound").AddComponent<AudioSource>();
		board.fallFinishSound = Child(boardObject, "FallFinishSound").AddComponent<AudioSource>();
		board.hintMark = Child(boardObject, "HintMark").AddComponent<tk2dSprite>();

		GameObject blockObject = Child(boardObject, "Block");
		Block block = blockObject.AddComponent<Block>();
		block.blockManager = board;
		block.sprite = Child(blockObject, "Sprite").AddComponent<tk2dSprite>();
		block.hideSprite = Child(blockObject, "HideSprite").AddComponent<tk2dSprite>();
		block.particle = Particle(blockObject, "Particle");
		block.plateExplosion = Particle(blockObject, "PlateExplosion");
		board.blockBase = block;

		GameObject gaugeObject = new GameObject("TimeGauge");
		gauge = gaugeObject.AddComponent<TimeGauge>();
		gauge.timeGaugePrefab = Child(gaugeObject, "Bar");
		gauge.addTimeLabel = Child(gaugeObject, "AddTimeLabel").AddComponent<TextMesh>();
		gauge.restTimeLabel = Child(gaugeObject, "RestTimeLabel").AddComponent<TextMesh>();
		board.timeGauge = gauge;

		GameObject windowObject = new GameObject("MessageWindow");
		messageWindow = windowObject.AddComponent<MessageWindow>();
		messageWindow.window = Child(windowObject, "Window");
		// Hidden until opened. Screen reports the window by its activeSelf.
		messageWindow.window.SetActive(false);
		messageWindow.fillter = Child(windowObject, "Filter");
		messageWindow.fillter.SetActive(false);
		messageWindow.endMyFillter = Child(windowObject, "EndFilter");
		messageWindow.endMyFillter.SetActive(false);
		messageWindow.titleLabel = Child(messageWindow.window, "Title").AddComponent<UILabel>();
		messageWindow.titleJp = "あそびかた";
		messageWindow.titleEn = "How to play";
		messageWindow.textMesh = Child(messageWindow.window, "Text").AddComponent<TextMesh>();
		messageWindow.text = "Swap neighbouring blocks to line up " + board.blockReleaseCount + " of one colour.";
		messageWindow.tweenInvisibleObjects = new List<GameObject> { messageWindow.textMesh.gameObject };
		messageWindow.openTweenType = MessageWindow.TweenType.Scale;
		messageWindow.closeTweenType = MessageWindow.TweenType.Scale;

		GameObject titleObject = new GameObject("Title");
		adController = titleObject.AddComponent<AdController>();
		titleObject.AddComponent<TitleAdOpner>().adController = adController;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		// Parenting makes the child's world position follow the parent's position and scale.
		child.transform.parent = parent.transform;
		return child;
	}

	static ParticleSystem Particle(GameObject parent, string name)
	{
		GameObject particle = Child(parent, name);
		// Block sets particle.renderer.material, and renderer is GetComponent<Renderer>(), so
		// without this Renderer it would be null.
		particle.AddComponent<Renderer>();
		return particle.AddComponent<ParticleSystem>();
	}

	public void Frame()
	{
		Engine.Frame(FrameTime);
	}

	public void Wait(float seconds)
	{
		// Runs frames while i is below seconds ÷ FrameTime, so the count rounds up: 0.1 s runs 6
		// frames, and zero or a negative wait runs none.
		for(int i = 0; i < seconds / FrameTime; ++ i)
		{
			Frame();
		}
	}

	/// <summary>
	/// Idle only when no swap, fall, release, pending judge or combo remains and no iTween is still
	/// moving the window.
	/// </summary>
	public bool AtRest => board.swapTotal == 0 && board.fallTotal == 0 && board.releaseTotal == 0 && !board.judgeFlag
		&& board.comboCount == 0 && messageWindow.window.GetComponent<iTween>() == null;

	// Runs frames until the board and the window have been at rest for two frames (a minute at most).
	public void Settle()
	{
		// Any busy frame resets rest to 0, so only two consecutive idle frames end the loop. The
		// cap ends it even if the board never rests.
		for(int frame = 0, rest = 0; frame < 3600 && rest < 2; ++ frame)
		{
			Frame();
			rest = AtRest ? rest + 1 : 0;
		}
	}

	public void Press(int column, int row)
	{
		// The block's world position goes through the camera to screen pixels with the button
		// held. One Frame lets scripts see GetMouseButtonDown on the first press only.
		Input.SetMouse(camera.WorldToScreenPoint(board.blocks[row, column].transform.position), true);
		Frame();
	}

	public void Release()
	{
		// Keeps the last pointer position and lifts the button.
		Input.SetMouse(Input.mousePosition, false);
		Frame();
	}

	public void Drag(int column, int row, int toColumn, int toRow)
	{
		// The second Press keeps the button held and moves the pointer, so it reads as a drag, not
		// a new press. The drag takes three frames in all.
		Press(column, row);
		Press(toColumn, toRow);
		Release();
	}

	public void Tap(int column, int row)
	{
		Press(column, row);
		Release();
	}

	// Each cell: its type's letter, its colour where the type shows one, its plate's life.
	public string Screen()
	{
		// Three spaces for the row label, then "  c" per column, matching three characters per
		// cell.
		StringBuilder screen = new StringBuilder("   ");
		for(int column = 0; column < board.blockTotalX; ++ column)
		{
			screen.Append("  " + column);
		}
		for(int row = 0; row < board.blockTotalY; ++ row)
		{
			screen.Append("\n" + row + "  ");
			for(int column = 0; column < board.blockTotalX; ++ column)
			{
				Block block = board.blocks[row, column];
				// The letter's index equals the type number.
				screen.Append(TypeLetters[block.type]);
				// Only types with several colour sprites show a digit. Type 0 with colour 2 and
				// plate life 1 prints " 21".
				screen.Append(board.blockAttributeList[block.type].spriteNames.Count > 1 ? (char)('0' + block.blockColor) : ' ');
				screen.Append(block.plateLife > 0 ? (char)('0' + block.plateLife) : ' ');
			}
		}
		screen.Append("\ntime " + gauge.restTimeLabel.text + " " + gauge.addTimeLabel.text);
		if(board.hintMark.gameObject.activeSelf)
		{
			// Each block is printed as its column, then its row.
			screen.Append($"\nhint: {board.hintBlockA.indexX} {board.hintBlockA.indexY} with {board.hintBlockB.indexX} {board.hintBlockB.indexY}");
		}
		// The title comes from the label and the text from the window's text field.
		screen.Append("\nwindow: " + (messageWindow.window.activeSelf ? $"open, \"{messageWindow.titleLabel.text}\": {messageWindow.text}" : "closed"));
		return screen.ToString();
	}
}
