/*
 * Shows a mist around an actor by enabling a container object and fading in its child elements,
 * tinted for a god. A flag makes a repeated start or stop do nothing. Stopping fades the elements
 * out and hides the container only after a delay. Starting again cancels that pending hide, so it
 * cannot blank a restarted mist.
 */
using UnityEngine;
using GodspearP.GTween;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.Mist
{
	public class ActorMistEffect : MonoBehaviour
	{
		[SerializeField] private GameObject _mistObject;
		[SerializeField] private float _disableParentDelay = 0.5f;

		private ActorMistEffectElement[] _elements;
		private bool _isActive;

		private int _disableParentTweenId;

		private void Awake()
		{
			_elements = GetComponentsInChildren<ActorMistEffectElement>(true);
			_mistObject.SetActive(false);
		}

		internal void StartMistEffect(Scripts.Utils.Gods god)
		{
			if (_isActive) return;

			_isActive = true;
			LeanTween.cancel(_disableParentTweenId);
			_mistObject.SetActive(true);
			foreach (ActorMistEffectElement element in _elements)
			{
				// Elements that are inactive at call time are skipped.
				if (!element.isActiveAndEnabled) continue;

				element.SetGod(god);
				element.Activate();
			}
		}

		internal void StopMistEffect()
		{
			if (!_isActive) return;

			_isActive = false;
			foreach (ActorMistEffectElement element in _elements)
			{
				if (!element.isActiveAndEnabled) continue;

				element.Deactivate();
			}

			LeanTween.cancel(_disableParentTweenId);
			_disableParentTweenId = LeanTween.delayedCall(_disableParentDelay, () =>
			{
				_mistObject.SetActive(false);
			}).id;
		}
	}
}
