/*
 * Animates a window GameObject open and closed with iTween, using a scale, slide or
 * vertical-stretch style chosen separately for opening and closing. Setting openFlag drives
 * everything: it records the window's default scale and position on the first animated change,
 * hides the listed objects and shows the end filter, then starts a tween whose oncomplete targets
 * this object by method name. OpenTweenComplete or CloseTweenComplete then finishes the job: they
 * clear the end filter, run the callback lists, restore or hide the objects, and on close
 * deactivate the window and the backing filter. Update counts down the optional auto-close timer
 * and picks a Japanese or English title each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cross;

//----------------------------------------------
//		
//		MessageWindow
//		作成 [13/6/5]
//
//   Window開閉管理用
//----------------------------------------------
public class MessageWindow : MonoBehaviour
{
	/// <summary>
	/// Slide offsets from the default local position. For example, with a default x of 0,
	/// Slide_Right opens from x 480 to x 0 and closes from 0 to 480.
	/// </summary>
	const float OutScreenX = 480f;
	const float OutScreenY = 800f;

	//Window
	public GameObject window;

	//タイトルのラベル
	public UILabel titleLabel;

	//タイトル日本語
	public string titleJp;

	//タイトル英語
	public string titleEn;

	//メッセージ
	public TextMesh textMesh;

	//裏のフィルター -> OpenFlag
	public GameObject fillter;

	//演出終了用フィルター -> Open,CloseFlag
	public GameObject endMyFillter;

	//開くときのTween
	public TweenType openTweenType;

	//閉じるときのTween
	public TweenType closeTweenType;

	//開閉してる間に非表示にするオブジェクト
	public List<GameObject> tweenInvisibleObjects;

	//Windowデフォルトの大きさ
	Vector3 defaultScale;

	//Windowデフォルトの座標
	Vector3 defaultPosition;

	/// <summary>
	/// The last requested state, which openFlag returns. It can read false while a close tween is
	/// still running, because the window is only deactivated when that tween completes.
	/// </summary>
	bool openFlagValue;

	//TweenType
	public enum TweenType
	{
		None = 0,
		Scale,
		Slide_Right,
		Slide_Up,
		Slide_Left,
		Slide_Down,
		OpenY,
	}
	Vector3 pos;

	//開く＆閉じるごとに実行するコールバック
	public List<CallMethod> openFinishMethodList = new List<CallMethod>();
	public List<CallMethod> closeFinishMethodList = new List<CallMethod>();

	//トゥイーンタイム
	public float tweenTime = 0.5f;

	void Start()
	{
	}
	
	//初フレームかどうか
	bool first = true;

	/// <summary>
	/// Seconds after an open animation finishes before Close is called. A value of 0 or less
	/// disables it, because the countdown only runs while the timer is above 0.
	/// </summary>
	public float autoCloseTime;
	/// <summary>
	/// Loaded from autoCloseTime in OpenTweenComplete and counted down in UpdateAutoClose.
	/// </summary>
	float autoCloseTimer;

	void Update()
	{
		UpdateAutoClose();

		// The title is replaced only when both texts are set, so leaving either empty keeps the
		// label's own text.
		if (titleLabel != null && !string.IsNullOrEmpty(titleJp) && !string.IsNullOrEmpty(titleEn))
		{
			// Any system language other than Japanese gets the English title.
			titleLabel.text = Application.systemLanguage == SystemLanguage.Japanese ? titleJp : titleEn;
		}
	}
	public string text
	{
		get
		{
			return textMesh.text;
		}
		set
		{
			textMesh.text = value;
		}
	}

	//フィルターの状態
	public bool fillterFlag
	{
		get
		{
			return fillter.gameObject.activeSelf;
		}
		set
		{
			if (fillter == null)
			{
				return;
			}
			// SetActive is only called when the state actually changes.
			if (fillter.gameObject.activeSelf != value)
			{
				fillter.gameObject.SetActive(value);
			}
		}
	}

	/// <summary>
	/// When no window is assigned, this falls back to this object; activeInHierarchy is also false
	/// when a parent is inactive.
	/// </summary>
	public bool GetWindowActiveInHierarchy()
	{
		if (window == null)
		{
			window = this.gameObject;
		}

		return window.activeInHierarchy;
	}

	//開いてるかどうか（見た目）
	public bool openFlag
	{
		get
		{
			if (window == null)
			{
				window = this.gameObject;
				// On the first read with no window assigned, this object is adopted and the flag
				// is seeded from its current active state.
				openFlagValue = window.activeSelf;
			}
			return openFlagValue;
		}
		set
		{
			if (window == null)
			{
				window = this.gameObject;
			}

			// The value is stored before the early returns, so openFlag reports the request even
			// when no animation starts.
			openFlagValue = value;

			//変更がなければ何もしない
			if (window.activeSelf == value)
			{
				// If the window is already in the requested state, nothing else happens; for
				// example, closing an inactive window leaves its filters and callbacks untouched.
				return;
			}

			//開閉演出終了用フィルター
			if (endMyFillter != null)
			{
				// This is shown before the running-tween check, so it stays on until some
				// completion handler turns it off.
				endMyFillter.gameObject.SetActive(true);
			}

			//トゥイーン中は何もしない
			if (window.GetComponent<iTween>() != null)
			{
				// An iTween component on the window means a tween is still running, so this
				// request starts no new animation.
				return;
			}

			Hashtable args = new Hashtable();
			// The default scale and position are captured only on the first animated change; every
			// later tween returns to these values, so moving the window afterwards is not picked
			// up.
			if (first)
			{
				first = false;
				defaultScale = window.transform.localScale;
				defaultPosition = window.transform.localPosition;
			}

			//トゥイーン中非表示にするものは非表示にする
			for (int i = 0; i < tweenInvisibleObjects.Count; i++)
			{
				if (tweenInvisibleObjects[i] == null)
				{
					continue;
				}

				tweenInvisibleObjects[i].gameObject.SetActive(false);
			}

			//閉じている場合
			if (value)
			{
				//指定されたTweenを実行
				switch (openTweenType)
				{
					case TweenType.Scale:
						// The window starts at a scale of 0.1 and grows back to the captured
						// default scale with an overshoot ease.
						window.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
						args.Add("scale", defaultScale);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.easeOutBack);
						args.Add("time", tweenTime);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "OpenTweenComplete");
						iTween.ScaleTo(window, args);
						break;
					case TweenType.Slide_Right:
						pos = defaultPosition;
						pos.x+= OutScreenX;
						window.gameObject.transform.localPosition = pos;
						args.Add("x", defaultPosition.x);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.easeOutBack);
						args.Add("time", tweenTime);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "OpenTweenComplete");
						iTween.MoveTo(window, args);
						break;
					case TweenType.Slide_Left:
						pos = defaultPosition;
						pos.x-= OutScreenX;
						window.gameObject.transform.localPosition = pos;
						args.Add("x", defaultPosition.x);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.easeOutBack);
						args.Add("time", tweenTime);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "OpenTweenComplete");
						iTween.MoveTo(window, args);
						break;
					case TweenType.Slide_Up:
						pos = defaultPosition;
						pos.y+= OutScreenY;
						window.gameObject.transform.localPosition = pos;
						args.Add("y", defaultPosition.y);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.easeOutBack);
						args.Add("time", tweenTime);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "OpenTweenComplete");
						iTween.MoveTo(window, args);
						break;
					case TweenType.Slide_Down:
						pos = defaultPosition;
						pos.y-= OutScreenY;
						window.gameObject.transform.localPosition = pos;
						args.Add("y", defaultPosition.y);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.easeOutBack);
						args.Add("time", tweenTime);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "OpenTweenComplete");
						iTween.MoveTo(window, args);
						break;
					case TweenType.OpenY:
						// The window starts almost flat vertically and stretches linearly to a y
						// scale of 1, not to the captured default scale.
						window.gameObject.transform.localScale = new Vector3(1f, 0.00001f, 1);
						
						args.Add("y", 1f);
						args.Add("time", tweenTime);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.linear);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "OpenTweenComplete");
						iTween.ScaleTo(window, args);
						break;
					default:
						// With None, the open completes at once, before the window is activated
						// below, so the callbacks run while the window may still be inactive.
						OpenTweenComplete();
						break;
				}
			}
			else
			{
				switch (closeTweenType)
				{
					case TweenType.Scale:
						// The window shrinks from its captured default scale down to 0.1 before it
						// is hidden.
						window.gameObject.transform.localScale = defaultScale;
						args.Add("scale", new Vector3(0.1f, 0.1f, 0.1f));
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.easeInBack);
						args.Add("time", tweenTime);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "CloseTweenComplete");
						iTween.ScaleTo(window, args);
						break;
					case TweenType.Slide_Right:
						window.gameObject.transform.localPosition = defaultPosition;
						// The window slides out from its default position to 480 units right of
						// it.
						args.Add("x", defaultPosition.x+ OutScreenX);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.easeInBack);
						args.Add("time", tweenTime);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "CloseTweenComplete");
						iTween.MoveTo(window, args);
						break;
					case TweenType.Slide_Left:
						window.gameObject.transform.localPosition = defaultPosition;
						args.Add("x", defaultPosition.x- OutScreenX);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.easeInBack);
						args.Add("time", tweenTime);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "CloseTweenComplete");
						iTween.MoveTo(window, args);
						break;
					case TweenType.Slide_Up:
						window.gameObject.transform.localPosition = defaultPosition;
						args.Add("y", defaultPosition.y+ OutScreenY);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.easeInBack);
						args.Add("time", tweenTime);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "CloseTweenComplete");
						iTween.MoveTo(window, args);
						break;
					case TweenType.Slide_Down:
						window.gameObject.transform.localPosition = defaultPosition;
						args.Add("y", defaultPosition.y- OutScreenY);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.easeInBack);
						args.Add("time", tweenTime);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "CloseTweenComplete");
						iTween.MoveTo(window, args);
						break;
					case TweenType.OpenY:
						
						// The window collapses vertically to a near-zero y scale.
						args.Add("y", 0.00001f);
						args.Add("time", tweenTime);
						args.Add("islocal", true);
						args.Add("easetype", iTween.EaseType.linear);
						args.Add("oncompletetarget", this.gameObject);
						args.Add("oncomplete", "CloseTweenComplete");
						iTween.ScaleTo(window, args);
						break;
					default:
						// With None, the close completes immediately and deactivates the window in
						// this same call.
						CloseTweenComplete();
						break;
				}
			}

			//開く時にはWindowをアクティブにする必要がある
			if (value)
			{
				// Activation happens after the tween has been started; on the close path the
				// window stays active until CloseTweenComplete.
				if (!window.activeSelf)
				{
					window.SetActive(true);
				}
				// The backing filter stays on while the window is open and is cleared in
				// CloseTweenComplete.
				fillterFlag = true;
			}
		}
	}

	//トゥイーンが終わったら開く処理の後始末をする
	void OpenTweenComplete()
	{
		if (endMyFillter != null)
		{
			endMyFillter.SetActive(false);
		}

		// Callbacks run in list order, and null entries are skipped.
		for (int i = 0; i < openFinishMethodList.Count; i++)
		{
			if (openFinishMethodList[i] == null)
			{
				continue;
			}

			openFinishMethodList[i].Call();
		}

		for (int i = 0; i < tweenInvisibleObjects.Count; i++)
		{
			if (tweenInvisibleObjects[i] == null)
			{
				continue;
			}

			// Objects hidden during the tween reappear only once the open has finished.
			tweenInvisibleObjects[i].gameObject.SetActive(true);
		}

		// The auto-close countdown starts from here, after the open animation, not when Open was
		// called.
		autoCloseTimer = autoCloseTime;
	}

	//トゥイーンが終わったら閉じる処理の後始末をする
	void CloseTweenComplete()
	{
		// The backing filter is cleared before the callbacks run, so callbacks see it already off.
		fillterFlag = false;

		if (endMyFillter != null)
		{
			endMyFillter.SetActive(false);
		}

		for (int i = 0; i < closeFinishMethodList.Count; i++)
		{
			if (closeFinishMethodList[i] == null)
			{
				continue;
			}

			closeFinishMethodList[i].Call();
		}

		for (int i = 0; i < tweenInvisibleObjects.Count; i++)
		{
			if (tweenInvisibleObjects[i] == null)
			{
				continue;
			}

			// These objects stay hidden after closing until the next open completes.
			tweenInvisibleObjects[i].gameObject.SetActive(false);
		}

		// The window is deactivated last, after the callbacks have run.
		window.SetActive(false);
	}

	//強制開く
	public void Open()
	{
		// Open and Close only set openFlag, so all of its rules apply, including ignoring requests
		// while a tween is running.
		openFlag = true;
	}

	//強制閉じる
	public void Close()
	{
		openFlag = false;
	}
	//AutoClose更新
	void UpdateAutoClose()
	{
		if (autoCloseTimer > 0)
		{
			autoCloseTimer -= Time.deltaTime;
			// For example, with autoCloseTime set to 3, the timer drops by each frame's delta;
			// once it goes below 0 it is clamped to 0 and Close is called once.
			if (autoCloseTimer < 0)
			{
				autoCloseTimer = 0;
				Close();
			}
		}
	}
}
