/*
 * Shows a row of identical icons whose number follows iconsToShow, all of them either alerted or
 * plain. It plays one sound when the row grows and another when it shrinks, judged by comparing
 * the list's MaxFetchedIndex with the value from the previous Show. Hide resets that value to -1,
 * so the next Show with any icons counts as growth.
 */
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Punishment.UI
{
    public class PoliceIcons : MonoBehaviour
    {
        [SerializeField] private PoliceIcon _icon;
        [SerializeField] private BaseSoundEvent _onIconAdded;
        [SerializeField] private BaseSoundEvent _onIconRemoved;

        private int _lastShowIndex = -1;
        private ControlList<PoliceIcon> _icons;
        
        private void Awake()
        {
            // Each icon not fetched in a pass is hidden through onRelease by the list, so unused
            // slots shrink out with their animation.
            _icons = new(_icon, onRelease: icon => icon.Hide());
        }

        public void Show(int iconsToShow, bool showAlerted = false)
        {
            gameObject.SetActive(true);

            using (_icons.UpdateScope)
            {
                for (int i = 0; i < iconsToShow; i++)
                {
                    var icon = _icons.Get();
                    icon.Show(showAlerted);
                }
            }

            if (_icons.MaxFetchedIndex > _lastShowIndex)
            {
                _onIconAdded?.Play();
            }
            else if (_icons.MaxFetchedIndex < _lastShowIndex)
            {
                _onIconRemoved?.Play();
            }

            _lastShowIndex = _icons.MaxFetchedIndex;
        }
        
        public void Hide()
        {
            _lastShowIndex = -1;
            _icons.Reset();   
            gameObject.SetActive(false);
        }
    }
}
