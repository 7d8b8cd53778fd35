/*
 * A ScriptableObject asset that maps each god to a voice-line path string.
 */
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using UnityEngine;
using GodspearP.BasicUtilities;

namespace Bralezo.Scripts.Audio
{
    [CreateAssetMenu(fileName = "VoiceLineGodConfig", menuName = "Bralezo/Misc/God Voiceline Set", order = 3)]
    public class VoiceLineGodConfig : IdentifiableScriptableObject
    {
        [SerializeField, HideInInspector] private EnumDictionary<Gods, string> _godVoiceLinePaths = new EnumDictionary<Gods, string>();

        public string GetVoiceLinePath(Gods god)
        {
            // Gods with no entry get string.Empty rather than null.
            return _godVoiceLinePaths.TryGetValue(god, out string voiceLinePath)
                ? voiceLinePath
                : string.Empty;
        }
    }
}
