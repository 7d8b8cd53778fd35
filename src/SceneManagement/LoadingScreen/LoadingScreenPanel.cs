/*
 * Loading screen panel that picks a random loading text each time it opens and spins a rotator
 * endlessly until it closes, which cancels the spin.
 */
using GodspearP.BasicUtilities;
using GodspearP.GTween;
using GodspearP.UIElements;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.SceneManagement.LoadingScreen
{
    public class LoadingScreenPanel : BaseUIPanel
    {
        [SerializeField] private GameObject _loopingRotator;
        [SerializeField] private LeanTweenData _rotationData;
        [SerializeField] private TextMeshProUGUI _loadingText;
        [SerializeField] private string[] _possibleLoadingTexts;
        private int _rotationTweenId;

        protected override void WasOpened(bool isSilent)
        {
            base.WasOpened(isSilent);

            _loadingText.text = _possibleLoadingTexts.GetRandomValue();

            // Reset so each open starts the spin from zero rotation.
            _loopingRotator.transform.rotation = Quaternion.identity;

            // Tweens from 0 to 359 over the configured duration and restarts from the start on
            // each loop; the angle is negated, so the rotator turns clockwise on screen.
            _rotationTweenId = LeanTween.value(_loopingRotator, 0, 359, _rotationData.Duration)
                .setOnUpdate(value => _loopingRotator.transform.rotation = Quaternion.Euler(0, 0, -value))
                .setData(_rotationData)
                .setLoopClamp()
                .id;
        }

        protected override void WasClosed(bool isSilent)
        {
            base.WasClosed(isSilent);

            LeanTween.cancel(_rotationTweenId);
        }
    }
}
