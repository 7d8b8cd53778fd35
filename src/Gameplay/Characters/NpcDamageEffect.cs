/*
 * Plays a hit reaction on an NPC when it is struck by one of the listed item types. DamageTaken
 * checks the attacker's active Opsive inventory item. It then runs a chained shake of _shakeObject
 * and a two-phase flash of the _HitBlend shader value across the renderers cached in Awake, and
 * invokes _damageEffectEvent. The shake is tracked by a single tween id, so a new hit cancels the
 * shake that is running.
 */
using System.Linq;
using GodspearP.GTween;
using Opsive.Shared.Inventory;
using Opsive.UltimateCharacterController.Inventory;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.Characters
{
	public class NpcDamageEffect : MonoBehaviour
	{
		[SerializeField] private ItemDefinitionBase[] _itemsCausingDamageEffect;
		[SerializeField] private GameObject _shakeObject;
		[SerializeField] private LeanTweenData _shakeData;
		[SerializeField] private int _shakeAmount;
		[SerializeField] private float _shakeDistance;
		[SerializeField] private LeanTweenData _hitFlashDataIn;
		[SerializeField] private LeanTweenData _hitFlashDataOut;
		[SerializeField] private UnityEvent _damageEffectEvent;

		private int _shakeTweenId;
		private Vector3 _originalPosition;

		private Renderer[] _renderers;

		private void Awake()
		{
			// Every shake is measured from this rest position and returns to it.
			_originalPosition = _shakeObject.transform.localPosition;
			_renderers = GetComponentsInChildren<Renderer>();
		}

		public void DamageTaken(Vector3 choppedPosition, Vector3 choppedDirection, GameObject attacker)
		{
			// Attackers without an Inventory component cause no effect.
			if (!attacker.TryGetComponent(out Opsive.UltimateCharacterController.Inventory.Inventory inventory))
			{
				return;
			}

			var activeItem = inventory.GetActiveCharacterItem();
			if (activeItem == null || !_itemsCausingDamageEffect.Contains(activeItem.ItemDefinition))
			{
				return;
			}
			
			StartShaking();
			DamageEffect();
			_damageEffectEvent.Invoke();
		}
		
		private void StartShaking()
		{
			// Cancelling first stops an older chain from still calling back into a new one.
			LeanTween.cancel(_shakeTweenId);

			int shakesDone = 0;

			void ShakeOnceAndContinue()
			{
				// Each finished tween calls this again. With _shakeAmount 3 there are three random
				// moves, then one move back to rest. With 0 it goes straight back to rest.
				if (shakesDone >= _shakeAmount)
				{
					StopShaking();
					return;
				}
				
				shakesDone++;
				ShakeOnce(ShakeOnceAndContinue);
			}
			
			ShakeOnceAndContinue();
		}

		private void ShakeOnce(System.Action onComplete)
		{
			// The offset is a random point within _shakeDistance of the rest position.
			_shakeTweenId = LeanTween.moveLocal(_shakeObject, _originalPosition + Random.insideUnitSphere * _shakeDistance, _shakeData.Duration)
				.setData(_shakeData)
				.setOnComplete(onComplete)
				.id;
		}

		private void StopShaking()
		{
			_shakeTweenId = LeanTween.moveLocal(_shakeObject, _originalPosition, _shakeData.Duration)
				.setData(_shakeData).id;
		}
		
		public void DamageEffect()
		{
			// Fades in to 1 and then, when complete, back out to 0. It can also be called on its
			// own, without the item check.
			LeanTween.value(0f, 1f, _hitFlashDataIn.Duration)
				.setData(_hitFlashDataIn)
				.setOnUpdate((float x) => { SetRenderMaterialHit(x); })
				.setOnComplete(() =>
				{
					LeanTween.value(1f, 0f, _hitFlashDataOut.Duration)
						.setData(_hitFlashDataOut)
						.setOnUpdate((float x) =>
						{
							SetRenderMaterialHit(x);
						});
				});
		}
		
		private void SetRenderMaterialHit(float hitBlend)
		{
			foreach (Renderer renderer in _renderers)
			{
				// Reading renderer.materials gives each renderer its own material instances, so
				// shared materials are left unchanged.
				foreach (Material material in renderer.materials)
				{
					material.SetFloat("_HitBlend", hitBlend);
				}
			}
		}
	}
}
