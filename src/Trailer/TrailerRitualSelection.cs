/*
 * Animates a ritual room. It turns the rotating parts around Y with tweens while a camera shake
 * and rotation sounds run, then fades in blood river and fountain materials through the x of an
 * _AlphaOverrideChannel vector, and resets or hides the demonic beams. Tween IDs are kept in two
 * lists, so every new rotation or state change cancels what is still running before starting
 * again. Rotations are offsets from each element's starting Y angle, read in Awake.
 * SetRitualRoomAsSelected jumps straight to the finished look; if it is called before Start, it
 * waits until Start has reset the room.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController.PlayerCamera;
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
	public class TrailerRitualSelection : MonoBehaviour
	{
		[SerializeField] private List<GameObject> _rotatingElements = new List<GameObject>();
		[SerializeField] private List<GameObject> _bloodRiverElements = new List<GameObject>();
		[SerializeField] private List<GameObject> _bloodFountains = new List<GameObject>();
		[SerializeField] private LeanTweenType _rotationEasing = LeanTweenType.easeInOutSine;
		
		[Space]
		[SerializeField] private List<DemonicBeam> _beams = new List<DemonicBeam>();

		private readonly List<int> _rotatingElementsStartingYRotation = new List<int>();
		private readonly List<Material> _bloodRiverMaterials = new List<Material>();
		private readonly List<int> _bloodRiverTweenIds = new List<int>();
		private readonly List<Material> _bloodFountainMaterials = new List<Material>();
		private readonly List<int> _rotatingTweenIds = new List<int>();
		private float _lastRitualRotationAmount;
		private bool _hasStarted;
		private bool _applySelectedStateWhenStarted;
		
		[SerializeField] private BaseSoundEvent _ritualRoomRotationSoundStart;
		[SerializeField] private BaseSoundEvent _ritualRoomRotationSoundLoop;
		[SerializeField] private BaseSoundEvent _ritualRoomRotationSoundEnd;

		private void Awake()
		{
			foreach (GameObject element in _rotatingElements)
			{
				// The cast to int drops the fraction, so 89.7 degrees is stored as 89.
				_rotatingElementsStartingYRotation.Add((int) element.transform.localRotation.eulerAngles.y);
			}
		}

		private void Start()
		{
			SetupRitualRoom();
			_hasStarted = true;
			// Start resets the room first, so a selection requested earlier is applied after that
			// reset instead of being undone by it.
			if (_applySelectedStateWhenStarted)
			{
				_applySelectedStateWhenStarted = false;
				SetRitualRoomAsSelected();
			}
		}

		private void OnDisable()
		{
			StopRitualRoomCameraShake();
		}

		public void SetupRitualRoom()
		{
			DisableBloodRivers();
			DisableBloodFountains();
			ResetDemonicBeams();
		}
		public void ResetDemonicBeams()
		{
			foreach (DemonicBeam beam in _beams)
			{
				beam.Reset();
			}
		}

		private void DisappearDemonicBeams()
		{
			foreach (DemonicBeam beam in _beams)
			{
				beam.Disappear();
			}
		}

		private void DisableBloodRivers()
		{
			foreach (int tweenId in _bloodRiverTweenIds)
			{
				LeanTween.cancel(tweenId);
			}
			_bloodRiverTweenIds.Clear();
			_bloodRiverMaterials.Clear();
			// Renderer.material returns a per-renderer instance, so these alpha writes affect only
			// these objects; the list is refilled on each call.
			_bloodRiverElements.ForEach(element => _bloodRiverMaterials.Add(element.GetComponent<Renderer>().material));
			foreach (Material material in _bloodRiverMaterials)
			{
				// Rivers start at x = 0 here; FadeInBloodRivers raises x to 0.5 and the selected
				// state sets it to 1.
				material.SetVector("_AlphaOverrideChannel", new Vector4(0, 0, 0, 0));
			}
		}

		private void DisableBloodFountains()
		{
			_bloodFountainMaterials.Clear();
			_bloodFountains.ForEach(element => _bloodFountainMaterials.Add(element.GetComponent<Renderer>().material));
			foreach (Material material in _bloodFountainMaterials)
			{
				material.SetVector("_AlphaOverrideChannel", new Vector4(0, 0, 0, 0));
			}
			foreach (GameObject bloodFountain in _bloodFountains)
			{
				bloodFountain.SetActive(false);
			}
		}

		private void EnableBloodRivers()
		{
			FadeInBloodRivers();
		}

		private void EnableBloodFountains()
		{
			FadeInBloodFountains();
			foreach (GameObject bloodFountain in _bloodFountains)
			{
				bloodFountain.SetActive(true);
			}
		}

		private void FadeInBloodRivers()
		{
			_bloodRiverMaterials.Clear();
			_bloodRiverElements.ForEach(element => _bloodRiverMaterials.Add(element.GetComponent<Renderer>().material));
			foreach (Material material in _bloodRiverMaterials)
			{
				material.SetVector("_AlphaOverrideChannel", new Vector4(0, 0, 0, 0));
			}
			foreach (int tweenId in _bloodRiverTweenIds)
			{
				LeanTween.cancel(tweenId);
			}
			_bloodRiverTweenIds.Clear();
			// A single 1-second eased tween from 0 to 0.5 starts after a 0.1 s delay and writes x
			// on every river material on each update.
			_bloodRiverTweenIds.Add(LeanTween.value(gameObject, 0f, 0.5f, 1f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((value) =>
			{
				foreach (Material material in _bloodRiverMaterials)
				{
					material.SetVector("_AlphaOverrideChannel", new Vector4(value, 0, 0, 0));
				}
			}).setDelay(0.1f).id);
		}
		
		/// <summary>
		/// The fountain fade also goes from 0 to 0.5, but over 0.25 s with no delay, and it writes
		/// only the fountain materials.
		/// </summary>
		private void FadeInBloodFountains()
		{
			_bloodFountainMaterials.Clear();
			_bloodFountains.ForEach(element => _bloodFountainMaterials.Add(element.GetComponent<Renderer>().material));
			// The fountain tween goes into the river id list beside the river fade, so
			// DisableBloodRivers cancels both.
			_bloodRiverTweenIds.Add(LeanTween.value(gameObject, 0, 0.5f, 0.25f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((value) =>
			{
				foreach (Material material in _bloodFountainMaterials)
				{
					material.SetVector("_AlphaOverrideChannel", new Vector4(value, 0, 0, 0));
				}
			}).id);
		}

		/// <summary>
		/// The parameter order is time, then amount, the reverse of
		/// RotateRitualRoomAndSetAsSelected.
		/// </summary>
		public void RotateRitualRoom(float rotationTime, float rotationAmount, bool disappearDemonicBeams = true)
		{
			StopRitualRoomCameraShake();
			foreach (int id in _rotatingTweenIds)
			{
				LeanTween.cancel(id);
			}
			_rotatingTweenIds.Clear();
			// Rivers drop to zero during the turn, and the end step fades them back in; this also
			// cancels a fountain fade still running.
			DisableBloodRivers();
			_lastRitualRotationAmount = rotationAmount;

			_ritualRoomRotationSoundStart?.Play();
			_ritualRoomRotationSoundLoop?.Play();
			
			StartRitualRoomCameraShake();
			for (int i = 0; i < _rotatingElements.Count; i++)
			{
				GameObject element = _rotatingElements[i];
				// The target is absolute: a start of 90 with an amount of 45 tweens to (0, 135,
				// 0), so repeating the same amount doesn't turn the room any further.
				_rotatingTweenIds.Add(LeanTween.rotateLocal(element, new Vector3(0, rotationAmount + _rotatingElementsStartingYRotation[i], 0), rotationTime)
				  .setEase(_rotationEasing).id);
			}

			if (disappearDemonicBeams)
			{
				DisappearDemonicBeams();
			}
			else
			{
				ResetDemonicBeams();
			}
			
			// This must stay the last ID added, because RotateRitualRoomAndSetAsSelected replaces
			// the final entry in this list.
			_rotatingTweenIds.Add(LeanTween.delayedCall(rotationTime, () =>
			{
				StopRitualRoomCameraShake();
				EnableBloodRivers();
				EnableBloodFountains();
				
				_ritualRoomRotationSoundLoop?.Stop();
				_ritualRoomRotationSoundEnd?.Play();
			}).id);
		}

		public void RotateRitualRoomAndSetAsSelected(float rotationAmount, float rotationTime)
		{
			RotateRitualRoom(rotationTime, rotationAmount);
			// The turn ends in the selected look instead of the blood fading in: the end step that
			// RotateRitualRoom queued last is swapped for one that sets the room as selected.
			int endStep = _rotatingTweenIds.Count - 1;
			LeanTween.cancel(_rotatingTweenIds[endStep]);
			_rotatingTweenIds[endStep] = LeanTween.delayedCall(rotationTime, () =>
			{
				_ritualRoomRotationSoundEnd?.Play();
				SetRitualRoomAsSelected();
			}).id;
		}

		public void OffsetRitualRoomForSelection(float rotationTime)
		{
			// +45 degrees, keeping the last rotation amount unchanged
			float initialRotation = _lastRitualRotationAmount;
			float rotationAmount = initialRotation + 45f;
			// For this offset turn, the beams are reset instead of hidden.
			RotateRitualRoom(rotationTime, rotationAmount, disappearDemonicBeams: false);
			// RotateRitualRoom recorded the +45 value, so it is put back: from 90 the room turns
			// to 135 but stays recorded at 90, and a second call targets 135 again.
			_lastRitualRotationAmount = initialRotation;
		}
		
		/// <summary>
		/// Snaps at once and cancels every rotation tween, including the pending end step, so the
		/// blood doesn't fade in afterward.
		/// </summary>
		public void SetRitualRoomRotation(float rotationAmount)
		{
			StopRitualRoomCameraShake();
			foreach (int id in _rotatingTweenIds)
			{
				LeanTween.cancel(id);
			}
			_rotatingTweenIds.Clear();
			
			for (int i = 0; i < _rotatingElements.Count; i++)
			{
				GameObject element = _rotatingElements[i];
				element.transform.localRotation = Quaternion.Euler(0, rotationAmount + _rotatingElementsStartingYRotation[i], 0);
			}

			_lastRitualRotationAmount = rotationAmount;
		}
		
		public void SetRitualRoomAsSelected()
		{
			if (!_hasStarted)
			{
				// Deferred because SetupRitualRoom in Start would otherwise overwrite this look.
				_applySelectedStateWhenStarted = true;
				return;
			}
			
			foreach (int id in _rotatingTweenIds)
			{
				LeanTween.cancel(id);
			}
			_rotatingTweenIds.Clear();
			StopRitualRoomCameraShake();
			foreach (int tweenId in _bloodRiverTweenIds)
			{
				LeanTween.cancel(tweenId);
			}
			_bloodRiverTweenIds.Clear();
			_bloodRiverMaterials.Clear();
			_bloodRiverElements.ForEach(element => _bloodRiverMaterials.Add(element.GetComponent<Renderer>().material));
			foreach (Material material in _bloodRiverMaterials)
			{
				// Rivers are set to full at 1 and fountains to 0.25, unlike the 0.5 that the fades
				// reach.
				material.SetVector("_AlphaOverrideChannel", new Vector4(1, 0, 0, 0));
			}
			_bloodFountainMaterials.Clear();
			_bloodFountains.ForEach(element => _bloodFountainMaterials.Add(element.GetComponent<Renderer>().material));
			foreach (Material material in _bloodFountainMaterials)
			{
				material.SetVector("_AlphaOverrideChannel", new Vector4(0.25f, 0, 0, 0));
			}
			foreach (GameObject bloodFountain in _bloodFountains)
			{
				bloodFountain.SetActive(true);
			}
			DisappearDemonicBeams();

			_ritualRoomRotationSoundLoop?.Stop();
		}

		private void StartRitualRoomCameraShake()
		{
			// The same instance ID goes into both the start and the stop events, which pairs them
			// for this room.
			new StartPlayerCameraSustainedShakeEvent(PlayerCameraShakePreset.RitualRoomRotation, GetInstanceID(), transform.position).Publish();
		}

		private void StopRitualRoomCameraShake()
		{
			new StopPlayerCameraSustainedShakeEvent(GetInstanceID()).Publish();
		}
	}
}
