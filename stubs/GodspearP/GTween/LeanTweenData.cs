// Stand-in for GodspearP.GTween's LeanTweenData (working: the tween settings an asset holds; LTDescr.setData
// applies its ease and delay). In an asset: {"Duration": 0.5, "Delay": 0, "EaseType": "easeOutBack",
// "AnimationCurve": {"keys": [...]}}; the curve is used when EaseType is animationCurve.
using System;
using UnityEngine;

namespace GodspearP.GTween
{
    [Serializable]
    public class LeanTweenData
    {
        public float Duration = 1f;
        public float Delay;
        public LeanTweenType EaseType = LeanTweenType.linear;
        public AnimationCurve AnimationCurve = new AnimationCurve();

        /// <summary>
        /// The longest a tween made with this data can take, its delay included.
        /// </summary>
        public float MaxPossibleDuration => Delay + Duration;
    }
}
