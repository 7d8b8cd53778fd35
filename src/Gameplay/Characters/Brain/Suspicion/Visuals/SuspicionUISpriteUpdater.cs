/*
 * Picks a sprite and a color from serialized lists according to how full the suspicion fill image
 * is, and updates in edit mode too. The sprite goes to every image and the color only to the
 * first. A color change replays the scale animation while playing.
 */
using System.Collections.Generic;
using GodspearP.TweeningAnimations;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Visuals
{
    [ExecuteAlways]
    public class SuspicionUISpriteUpdater : MonoBehaviour
    {
        [SerializeField] private Image _suspicionUIFillImage;
        [SerializeField] private List<Image> _suspicionUIImages;
        [SerializeField] private List<Sprite> _suspicionUISprites;
        [SerializeField] private List<Color> _suspicionUIColors;

        [SerializeField] private AnimationSequence _scaleSequence = new AnimationSequence();
        
        private void Start()
        {
            _scaleSequence.InitialSetup(gameObject, this);
        }

        private void Update()
        {
            int spriteCount = _suspicionUISprites.Count;
            // Example: with 4 sprites, fill 0.6 gives floor(2.4) = 2, and fill 1 gives 4, clamped
            // to 3. The color list is read with the same index.
            int spriteIndex = Mathf.Clamp(Mathf.FloorToInt(_suspicionUIFillImage.fillAmount * spriteCount), 0, spriteCount - 1);

            if (_suspicionUIImages[0].sprite != _suspicionUISprites[spriteIndex])
            {
                foreach (var image in _suspicionUIImages)
                {
                    image.sprite = _suspicionUISprites[spriteIndex];
                }
            }
            
            // A color change marks a new band, so the scale animation restarts.
            if (_suspicionUIImages[0].color != _suspicionUIColors[spriteIndex])
            {
                UpdateTween();
                
                _suspicionUIImages[0].color = _suspicionUIColors[spriteIndex];
            }
        }

        private void UpdateTween()
        {
            // Skipped in edit mode, where ExecuteAlways still calls Update.
            if (Application.isPlaying)
            {
                _scaleSequence.StopAnimating(true);
                _scaleSequence.Reset();
                _scaleSequence.Animate(null);
            }
        }
    }
}
