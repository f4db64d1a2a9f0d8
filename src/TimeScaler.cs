using UnityEngine;

public class TimeScaler : MonoBehaviour {

	public bool readTimeScale= false;
	/// <summary>
	/// The slider keeps the value between 0 and 40.
	/// </summary>
	[Range(0f,40f)]
	public float timeScaleVal = 1f;
	
	// Update is called once per frame
	void Update () {
		if (readTimeScale) {
			timeScaleVal = Time.timeScale;
		} else {
			Time.timeScale = timeScaleVal;
		}
	}
}
