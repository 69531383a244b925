// Stand-in for iTween, the tweening library: MoveTo and ScaleTo with the Hashtable keys that the
// game uses (x, y, position, scale, islocal, time, easetype, oncomplete, oncompletetarget).
// A tween is a component on the object that it moves or scales. Each frame it eases from where
// the object was to the target, ends exactly on the target after its time, removes itself and
// then sends oncomplete to oncompletetarget. Positions are local, as every caller asks (islocal).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeOutQuad,
		easeInBack,
		easeOutBack,
	}

	bool scale;
	Vector3 from;
	Vector3 to;
	float time;
	float elapsed;
	EaseType easeType;
	string oncomplete;
	GameObject oncompletetarget;

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Begin(target, args, false, target.transform.localPosition, "position");
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Begin(target, args, true, target.transform.localScale, "scale");
	}

	static void Begin(GameObject target, Hashtable args, bool scale, Vector3 from, string key)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.scale = scale;
		tween.from = from;
		tween.to = args.Contains(key) ? (Vector3)args[key] : from;
		if (args.Contains("x")) tween.to.x = Convert.ToSingle(args["x"]);
		if (args.Contains("y")) tween.to.y = Convert.ToSingle(args["y"]);
		tween.time = Convert.ToSingle(args["time"]);
		tween.easeType = (EaseType)args["easetype"];
		tween.oncomplete = (string)args["oncomplete"];
		tween.oncompletetarget = (GameObject)args["oncompletetarget"] ?? target;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float t = time > 0 ? Mathf.Min(elapsed / time, 1) : 1;
		Vector3 value = t < 1 ? from + (to - from) * Ease(t) : to;
		if (scale)
		{
			transform.localScale = value;
		}
		else
		{
			transform.localPosition = value;
		}
		if (t >= 1)
		{
			Destroy(this);
			if (oncomplete != null)
			{
				oncompletetarget.SendMessage(oncomplete);
			}
		}
	}

	// Share of the way at time share t; the "back" eases overshoot by the usual 1.70158.
	float Ease(float t)
	{
		const float s = 1.70158f;
		switch (easeType)
		{
			case EaseType.easeOutQuad:
				return t * (2 - t);
			case EaseType.easeInBack:
				return t * t * ((s + 1) * t - s);
			case EaseType.easeOutBack:
				t -= 1;
				return t * t * ((s + 1) * t + s) + 1;
			default:
				return t;
		}
	}
}
