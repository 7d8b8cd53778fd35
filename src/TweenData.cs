/*
 * Holds serializable tween settings: duration, easing type, curve, start value and end value.
 */
using System;
using GodspearP.GTween;
using UnityEngine;

[Serializable]
public class TweenData
{
    public float Duration;
    public LeanTweenType Type;
    public AnimationCurve Curve;
    public float StartValue;
    public float EndValue;
}
