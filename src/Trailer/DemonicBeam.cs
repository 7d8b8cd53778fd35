/*
 * Hides a beam on demand by turning off its particle renderer at once, tweening its Y scale to
 * zero with the configured easing and then deactivating the object. Reset restores the scale
 * captured in Awake, re-enables the renderer and reactivates the object.
 */
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
	public class DemonicBeam : MonoBehaviour
	{
		[SerializeField] private float _disappearDuration = 0.5f;
		[SerializeField] private LeanTweenType _disappearEasing = LeanTweenType.easeOutBack;

        [SerializeField] private ParticleSystem _particleSystem;

		private Vector3 _originalScale;
        private ParticleSystemRenderer _particleSystemRenderer;

        private void Awake()
		{
			_originalScale = transform.localScale;
            _particleSystemRenderer = _particleSystem.GetComponent<ParticleSystemRenderer>();
        }

		public void Disappear()
		{
			_particleSystemRenderer.enabled = false;
            LeanTween.scaleY(gameObject, 0f, _disappearDuration)
				.setEase(_disappearEasing)
				.setOnComplete(() => gameObject.SetActive(false));
		}

		public void Reset()
		{
			transform.localScale = _originalScale;
            _particleSystemRenderer.enabled = true;
            gameObject.SetActive(true);
		}
	}
}
