/*
 * Turns a fade's progress value into a volume factor. The base type reads the curve directly, and
 * the lerp subtype passes the curve's output through valueRange.Lerp.
 */
using System;
using UnityEngine;

[Serializable]
public class FadeParamsBase {
	public AnimationCurve fadeCurve;

	public FadeParamsBase() {}
	
	public FadeParamsBase(AnimationCurve curve) {
		fadeCurve = curve;
	}

	/// <summary>
	/// fadeCurve must be set before this is called, because the parameterless constructor leaves it
	/// null.
	/// </summary>
	public virtual float Evaluate(float progress) {
		return fadeCurve.Evaluate(progress);
	}
}

[Serializable]
public class FadeParamsWithLerp : FadeParamsBase {
	
	public FloatRange valueRange;

	public FadeParamsWithLerp() {
		valueRange = new FloatRange();
	}

	public FadeParamsWithLerp(AnimationCurve curve, FloatRange _valueRange) {
		this.valueRange = _valueRange;
		fadeCurve = curve;
	}

	public void ChangeRange(float min, float max) {
		valueRange.min = min;
		valueRange.max = max;
	}

	public override float Evaluate(float progress) {
		// The range is applied after the curve, so ChangeRange can retarget a running fade without
		// touching the curve.
		return valueRange.Lerp(fadeCurve.Evaluate(progress));
	}
}
