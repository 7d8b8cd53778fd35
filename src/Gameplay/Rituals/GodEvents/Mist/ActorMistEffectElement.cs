/*
 * Fades one mist element in or out by tweening a shader alpha through a material property block,
 * alongside appear and disappear animation sequences, and tints it with a god's color. Every
 * Activate or Deactivate first cancels the running tween and both sequences, so a reversal starts
 * from the current alpha instead of fighting the old fade. Silent calls set the alpha at once.
 */
using UnityEngine;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using Bralezo.Scripts.Environment;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.Mist
{
	public class ActorMistEffectElement : MonoBehaviour
	{
		[SerializeField] private AnimationSequence _appearAnimation;
		[SerializeField] private AnimationSequence _disappearAnimation;

		[SerializeField] private LeanTweenData _fadeInData;
		[SerializeField] private LeanTweenData _fadeOutData;
		[SerializeField] private float _fullAlpha = 1;
		[SerializeField] private GodColorSet _godColor;

		/// <summary>
		/// Written through the property block, so the element's shared material stays unchanged.
		/// </summary>
		private static readonly int GeneralAlphaId = Shader.PropertyToID("_GeneralAlpha");
		private static readonly int ColorId = Shader.PropertyToID("_Color");

		private int _alphaTweenId;
		private Renderer _renderer;
		private MaterialPropertyBlock _propertyBlock;

		private void Awake()
		{
			_renderer = GetComponentInChildren<Renderer>();
			_propertyBlock = new MaterialPropertyBlock();

			_appearAnimation.InitialSetup(gameObject, this);
			_disappearAnimation.InitialSetup(gameObject, this);

			// Starting silently at zero alpha keeps the element invisible until its first
			// Activate.
			Deactivate(true);
			_appearAnimation.Reset();
		}

		internal void Activate(bool isSilent = false)
		{
			CancelAnimations();

			_appearAnimation.Animate(isSilent: isSilent);
			if (!isSilent)
			{
				// The fade starts from whatever alpha the block holds now, but it always uses the
				// full duration, even when only part of the fade remains.
				_alphaTweenId = LeanTween.value(gameObject, GetRendererAlpha(), _fullAlpha, _fadeInData.Duration)
					.setData(_fadeInData).setOnUpdate((float value) => SetRendererAlpha(value)).id;
			}
			else
			{
				SetRendererAlpha(_fullAlpha);
			}
		}

		internal void Deactivate(bool isSilent = false)
		{
			CancelAnimations();

			_disappearAnimation.Animate(isSilent: isSilent);
			if (!isSilent)
			{
				_alphaTweenId = LeanTween.value(gameObject, GetRendererAlpha(), 0, _fadeOutData.Duration)
					.setData(_fadeOutData).setOnUpdate((float value) => SetRendererAlpha(value)).id;
			}
			else
			{
				SetRendererAlpha(0);
			}
		}

		private float GetRendererAlpha()
		{
			_renderer.GetPropertyBlock(_propertyBlock);
			return _propertyBlock.GetFloat(GeneralAlphaId);
		}

		private void SetRendererAlpha(float alpha)
		{
			// Reading the block first keeps the color set by SetGod; writing a fresh block would
			// drop it.
			_renderer.GetPropertyBlock(_propertyBlock);
			_propertyBlock.SetFloat(GeneralAlphaId, alpha);
			_renderer.SetPropertyBlock(_propertyBlock);
		}

		private void CancelAnimations()
		{
			LeanTween.cancel(_alphaTweenId);
			_appearAnimation.Cancel();
			_disappearAnimation.Cancel();
		}

		internal void SetGod(Utils.Gods god)
		{
			_renderer.GetPropertyBlock(_propertyBlock);
			_propertyBlock.SetColor(ColorId, (Color)_godColor.GodColorSetScriptableObject.GodColors[god]);
			_renderer.SetPropertyBlock(_propertyBlock);
		}
	}
}
