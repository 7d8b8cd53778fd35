/*
 * Shows and hides the big god figures in step across the network session. Only the state authority
 * changes the networked active-god list, through ActivateGod and DeactivateGod. It then sends RPCs
 * so every client runs AppearGod or DisappearGod locally. When the local god matches
 * GameManager.God.CurrentGod, a random line comes from the positive voice line lists; otherwise it
 * comes from the negative ones. Clients that join later replay the appearance of every god already
 * in the list when Spawned runs.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using GodspearP.GTween;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;

namespace Bralezo.Scripts
{
    public partial class BigGodsManager : NetworkBehaviour
    {
        /// <summary>
        /// Tells DisappearGod why a god is leaving. EventCancelled is the only value that
        /// suppresses the goodbye line.
        /// </summary>
        public enum GodDeactivationReason : byte
        {
            None,
            EventCancelled,
            ChallengeCompleted,
            ChallengeFailed,
            CurseFinished
        }

        [SerializeField]
        private List<GodController> _bigGods = new List<GodController>();

        [SerializeField]
        private List<VoiceLineGodConfig> _helloVoicelinesPositive = new List<VoiceLineGodConfig>();

        [SerializeField]
        private List<VoiceLineGodConfig> _helloVoicelinesNegative = new List<VoiceLineGodConfig>();

        [SerializeField]
        private List<VoiceLineGodConfig> _goodbyeVoicelinesPositive = new List<VoiceLineGodConfig>();

        [SerializeField]
        private List<VoiceLineGodConfig> _goodbyeVoicelinesNegative = new List<VoiceLineGodConfig>();

        /// <summary>
        /// Lives in the network state, so late joiners receive it. ActivateGod rejects duplicates,
        /// so each god appears here at most once.
        /// </summary>
        [Networked, Capacity(3)]
        private NetworkLinkedList<Gods> _activeGods { get; }

        /// <summary>
        /// Late joiners get no appear RPC for gods that are already active, so they show those gods
        /// here at once, with no delay.
        /// </summary>
        public override void Spawned()
        {
            foreach (var god in _activeGods)
            {
                AppearGod(god);
            }
        }

        /// <summary>
        /// Every controller whose God matches is shown. Each one plays a random hello line. The
        /// chosen list must be non-empty, because Random.Range(0, 0) returns 0 and that index is
        /// then read.
        /// </summary>
        private void AppearGod(Gods god)
        {
            foreach (var bigGod in _bigGods)
            {
                if (bigGod.God == god)
                {
                    bigGod.Appear();
                    if (GameManager.God.CurrentGod == god)
                    {
                        bigGod.PlayVoiceLine(_helloVoicelinesPositive[UnityEngine.Random.Range(0, _helloVoicelinesPositive.Count)]);
                    }
                    else bigGod.PlayVoiceLine(_helloVoicelinesNegative[UnityEngine.Random.Range(0, _helloVoicelinesNegative.Count)]);
                }
            }
        }

        /// <summary>
        /// A cancelled event hides the figure silently. Any other reason also plays a goodbye line,
        /// positive or negative by the same CurrentGod rule as AppearGod.
        /// </summary>
        private void DisappearGod(Gods god, GodDeactivationReason reason)
        {
            foreach (var bigGod in _bigGods)
            {
                if (bigGod.God == god)
                {
                    bigGod.Disappear();
                    if (reason != GodDeactivationReason.EventCancelled)
                    {
                        if (GameManager.God.CurrentGod == god)
                        {
                            bigGod.PlayVoiceLine(_goodbyeVoicelinesPositive[UnityEngine.Random.Range(0, _goodbyeVoicelinesPositive.Count)]);
                        }
                        else bigGod.PlayVoiceLine(_goodbyeVoicelinesNegative[UnityEngine.Random.Range(0, _goodbyeVoicelinesNegative.Count)]);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if no controller is set up for the god.
        /// </summary>
        public void PlayVoiceLine(VoiceLineGodConfig voiceLine, Gods god)
        {
            GodController controller = _bigGods.FirstOrDefault(controller => controller.God == god);

            if (controller != null)
            {
                controller.PlayVoiceLine(voiceLine);
            }
        }

        #region Public API

        /// <summary>
        /// Calls from clients without state authority are ignored, as are None and a god that is
        /// already active.
        /// </summary>
        public void ActivateGod(Gods god, float activationDelay)
        {
            if (!HasStateAuthority || god == Gods.None || _activeGods.Contains(god))
            {
                return;
            }

            bool firstGod = _activeGods.Count == 0;
            _activeGods.Add(god);

            // The rotation is rolled only when the list goes from empty to one god. Integer
            // Random.Range excludes its maximum, so the turn is between -60 and 59 degrees.
            if (firstGod)
            {
                RPC_RotateGodPositions(Random.Range(-60, 60));
            }

            RPC_AppearGod(god, activationDelay);
        }

        public void DeactivateGod(Gods god, GodDeactivationReason reason)
        {
            if (!HasStateAuthority || !_activeGods.Contains(god))
            {
                return;
            }

            _activeGods.Remove(god);
            RPC_DisappearGod(god, reason);
        }

        #endregion

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_RotateGodPositions(int degrees)
        {
            // The gods stand around this object, so turning it about Y moves them all together.
            transform.localRotation = Quaternion.Euler(0f, degrees, 0f);
        }

        /// <summary>
        /// Each client waits out the delay on its own LeanTween timer.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_AppearGod(Gods god, float activationDelay)
        {
            // Skipped if the god was deactivated again while the delay ran.
            LeanTween.delayedCall(gameObject, activationDelay, () =>
            {
                if (_activeGods.Contains(god))
                {
                    AppearGod(god);
                }
            });
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_DisappearGod(Gods god, GodDeactivationReason reason)
        {
            DisappearGod(god, reason);
        }
    }
}
