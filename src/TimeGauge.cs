/*
 * Counts a time budget down each frame, eases a gauge's width toward the remaining fraction, and
 * shows a percentage and a fading bonus label. OnEnable refills to maxTime, and AddTime takes
 * bonuses of at least one.
 */
using UnityEngine;

public class TimeGauge : MonoBehaviour {
	[HideInInspector]public float restTime;
	public float maxTime = 100;
	public float speed = 0.01f;
	public float labelFadeSpeed = 0.5f;
	
	public bool stop = false;
	
	public GameObject	timeLogoPrefab;
	public GameObject	timeGaugePrefab;
	private Vector3		timeGaugeDefScl;
	public GameObject	bgPrefab;
	public TextMesh		addTimeLabel;
	public TextMesh		restTimeLabel;

	private float addTimeLabelAlpha;
	private float addTime;
	
	private Vector3		gaugeScl = new Vector3();

	void Awake()
	{
		// Full-size gauge scale, used as the 100% reference width.
		timeGaugeDefScl = timeGaugePrefab.transform.localScale;
	}

	// Use this for initialization
	void OnEnable () {
		restTime = maxTime;
	}
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(stop == false)
			restTime -= speed * Time.smoothDeltaTime;
		if(restTime < 0) restTime = 0;
		// AddTime can push restTime past maxTime, so it is clamped here.
		if(restTime > maxTime) restTime = maxTime;

		if(addTimeLabelAlpha > 0){
			addTimeLabelAlpha -= labelFadeSpeed * Time.deltaTime;
			// Alpha becomes two hex digits: 0.5 gives 127, written "7f".
			addTimeLabel.text = "<color=#ffffff"+((int)(0xff*Mathf.Max(0, addTimeLabelAlpha))).ToString("x2")+">+"+(int)addTime+"</color>";
		}else{
			addTimeLabelAlpha = 0;
			addTimeLabel.text = string.Empty;
			addTime = 0;
		}
		gaugeScl = timeGaugePrefab.transform.localScale;
		// Target width: restTime 50 of maxTime 100 gives half the default x.
		float tmp = timeGaugeDefScl.x*(restTime+0.01f) / maxTime;
		// Eases 10% toward the target per step, about one step per 1/60 s.
		for(int i = 0 ; i < Time.smoothDeltaTime*60 ; ++i){
			gaugeScl.x += (tmp - gaugeScl.x) * 0.1f;
		}
		timeGaugePrefab.transform.localScale = gaugeScl;

		restTimeLabel.text = string.Empty+(int)(100*restTime/maxTime)+"%";
	}

	public void AddTime(float time){
		if(time >= 1){
			addTime = time;
			restTime += time;
			addTimeLabelAlpha = 1;
			addTimeLabel.text = "<color=#ffffff"+((int)(0xff*addTimeLabelAlpha)).ToString("x2")+">+"+(int)addTime+"</color>";

		}
	}
}
