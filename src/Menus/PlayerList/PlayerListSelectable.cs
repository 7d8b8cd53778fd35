/*
 * Selectable that passes focus into the player list: when selected, it waits one frame and then
 * asks PlayerList to select its last player.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bralezo.Scripts.Menus.PlayerList
{
    public class PlayerListSelectable : Selectable
    {
        [SerializeField]
        private PlayerList _playerList;

        public override void OnSelect(BaseEventData eventData)
        {
            StartCoroutine(SelectLastPlayer());
        }

        private IEnumerator SelectLastPlayer()
        {
            yield return null;
            _playerList.SelectLastPlayer();
        }
    }
}
