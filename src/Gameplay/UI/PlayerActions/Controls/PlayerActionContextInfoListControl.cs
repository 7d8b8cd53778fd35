/*
 * Each frame, rebuilds the list of context info controls from the local player's context info,
 * taking one control from the list for each entry in the configured group that is not hidden.
 */
using Bralezo.Scripts.Gameplay.LocalPlayer;
using Bralezo.Scripts.Utils.Extensions;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.PlayerActions.Controls
{
    public class PlayerActionContextInfoListControl : LocalPlayerMonoBehaviour
    {
        [SerializeField, Tooltip("Which context info should be displayed?")] private PlayerActionContextInfoGroup _infoGroup;
        [SerializeField] private PlayerActionContextInfoControl _control;

        private Utils.ControlList<PlayerActionContextInfoControl> _controlList;

        protected override void OnLocalPlayerAssigned()
        {
            // The list is built from the template control when the local player is assigned, and
            // the component is enabled at that point so Update can use it.
            _controlList = new Utils.ControlList<PlayerActionContextInfoControl>(_control);
            enabled = true;
        }

        private void Update()
        {
            if (LocalPlayer == null)
            {
                return;
            }

            using (_controlList.UpdateScope)
            {
                foreach (PlayerActionContextInfo contextInfo in LocalPlayer.ActionContextInfo.ContextInfoList)
                {
                    // Skipping hidden entries here means no list control is taken for them.
                    if (contextInfo.InfoGroup != _infoGroup || contextInfo.DisplayStyle == PlayerActionContextInfoStyle.Hidden)
                    {
                        continue;
                    }

                    _controlList.Get().SetContextInfo(contextInfo);
                }
            }
        }
    }
}
