// Stand-in for CrazyMinnow SALSA's Salsa and Emoter components and their expression data (plain: they hold
// the analysis settings, emotes and flags set on them; no lip sync or face animation is computed).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class Salsa : MonoBehaviour
    {
        public delegate float GetExternalAnalysis();

        public static event EventHandler<SalsaNotificationArgs> StartedSalsaing;

        public bool useExternalAnalysis;
        public bool scaleExternalAnalysis = true;
        public GetExternalAnalysis getExternalAnalysis;
        /// <summary>
        /// Stays as set from outside: this stub never updates it from audio or from
        /// getExternalAnalysis, unlike SALSA, which recomputes the value while it runs.
        /// </summary>
        public float analysisValue;
        public Emoter emoter;

        private bool _isSalsaing;

        // Set from outside (a test) since no audio is analysed; turning it on raises StartedSalsaing.
        public bool IsSALSAing
        {
            get => _isSalsaing;
            internal set
            {
                bool started = value && !_isSalsaing;
                _isSalsaing = value;
                if (started)
                {
                    StartedSalsaing?.Invoke(this, new SalsaNotificationArgs { salsaInstance = this });
                }
            }
        }

        public class SalsaNotificationArgs : EventArgs
        {
            public Salsa salsaInstance;
        }
    }

    public class Emoter : MonoBehaviour
    {
        public List<EmoteExpression> emotes = new List<EmoteExpression>();

        private readonly HashSet<string> _activeEmotes = new HashSet<string>();

        internal bool IsEmoteActive(string emoteName) => _activeEmotes.Contains(emoteName);

        public EmoteExpression FindEmote(string emoteName)
        {
            foreach (EmoteExpression emote in emotes)
            {
                if (emote != null && emote.expData != null && emote.expData.name == emoteName)
                {
                    return emote;
                }
            }

            return null;
        }

        // Records whether the named emote is on; nothing is animated.
        public void ManualEmote(string emoteName,
            ExpressionComponent.ExpressionHandler handler = ExpressionComponent.ExpressionHandler.RoundTrip,
            float dynamicsTimingOverride = -1f, bool isActivating = true, float frac = 1f)
        {
            // The handler, timing override and fraction are ignored, so a RoundTrip emote stays
            // recorded as on until turned off, unlike SALSA, where a round trip returns to rest by
            // itself.
            if (isActivating)
            {
                _activeEmotes.Add(emoteName);
            }
            else
            {
                _activeEmotes.Remove(emoteName);
            }
        }
    }

    [Serializable]
    public class EmoteExpression
    {
        public Expression expData = new Expression();
    }

    [Serializable]
    public class Expression
    {
        public string name;
        public List<ExpressionComponent> components = new List<ExpressionComponent>();
        public List<InspectorControllerHelperData> controllerVars = new List<InspectorControllerHelperData>();
    }

    [Serializable]
    public class ExpressionComponent
    {
        public enum ControlType
        {
            Shape,
            Bone
        }

        public enum ExpressionHandler
        {
            OneWay,
            RoundTrip
        }

        public ControlType controlType;
        public bool isPersistent;
    }

    [Serializable]
    public class InspectorControllerHelperData
    {
        public Transform bone;
    }

    [Serializable]
    public class TformBase
    {
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 scale;

        public TformBase(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            this.pos = pos;
            this.rot = rot;
            this.scale = scale;
        }
    }
}
