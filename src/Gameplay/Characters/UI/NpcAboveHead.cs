/*
 * Shows an NPC's name above its head. The name container is hidden at awake and appears once
 * SetNpcName gives it text.
 */
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.UI
{
    public class NpcAboveHead : MonoBehaviour
    {
        [SerializeField] GameObject _npcNameContainer;
        [SerializeField] TMP_Text _npcNameText;

        private void Awake()
        {
            _npcNameContainer.SetActive(false);
        }

        public void SetNpcName(string npcName)
        {
            _npcNameContainer.SetActive(true);
            _npcNameText.text = npcName;
        }
    }
}
