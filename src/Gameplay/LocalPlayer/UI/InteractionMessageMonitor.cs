/*
 * Shows the name, icon, context message and primary action hint for the object the local player is
 * looking at, and highlights that object. The look detector reports the current target through an
 * event, and LateUpdate rebuilds the display from that target each frame. A failed ability start
 * on the same target shakes the context message with a short tween.
 */
using System.Linq;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Gameplay.UI.PlayerActions.Controls;
using Bralezo.Scripts.Theme;
using GodspearP.GTween;
using GodspearP.UIElements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.LocalPlayer.UI
{
	public class InteractionMessageMonitor : LocalPlayerMonoBehaviour
	{
		[SerializeField] private PlayerActionContextInfoGroup _primaryContextInfoGroup;
		
		
		[Space]
		[SerializeField] private TMP_Text _itemName;
		[SerializeField] private Image _itemIcon;
		[SerializeField] private TMP_Text _contextMessage;
		[SerializeField] private PlayerActionContextInfoControl _actionInfoControl;
		[SerializeField] private UiStateHandler _contextMessageHandler;

		[Space]
		[SerializeField] AppearableElement _appearElement;

		private IDetectableObject _detectableObject;
		
		/// <summary>
		/// Reused every frame and refilled by Assign for the current target.
		/// </summary>
		private readonly DetectableObjectContextInfo _detectableObjectContextInfo 
			= new ();

		private UiStateHandler _suspiciousDetectable;

		/// <summary>
		/// LeanTween id of the running shake, or -1 when none runs.
		/// </summary>
		private             int        _visualFeedbackTween = -1;

		protected override void OnLocalPlayerAssigned()
		{
			LocalPlayer.LookAt.ObjectDetectedRender +=  OnObjectDetectedRender;
			// The state handler on the item name's object marks suspicious targets.
			_suspiciousDetectable = _itemName.GetComponent<UiStateHandler>();
		}

		private void OnEnable()
		{
			GameEvent.AddListener<TryStartAbilityFailedEvent>(OnTryStartAbilityFailed);
		}
		private void OnDisable()
		{
			GameEvent.RemoveListener<TryStartAbilityFailedEvent>(OnTryStartAbilityFailed);
			// Passing true runs the shake's completion, which restores the message position and
			// the tween id.
			LeanTween.cancel(_visualFeedbackTween, true);
		}

		

		private void OnObjectDetectedRender(bool detected, IDetectableObject target)
		{
			var lastDetected = _detectableObject;
			
			_detectableObject = target;
			
			// Clears the previous target's highlight; UpdateMessage highlights the new target on
			// its next run.
			DetectableHighlightManager.Highlight(lastDetected, DetectableHighlightMode.NoHighlight);
		}

		private void LateUpdate()
		{
			UpdateMessage();
		}

		private void UpdateMessage()
		{	
			// With no player or no target, the whole panel hides.
			if (!CanShowUI())
			{
				_appearElement.Disappear(false);
				return;
			}
			
			// Refreshes the context info for the current target before any of its fields are read.
			_detectableObjectContextInfo.Assign(LocalPlayer, _detectableObject);
			_appearElement.Appear(false);
			
			if (_detectableObjectContextInfo.IsVisible)
			{
				// Takes the first non-hidden action hint in the primary group; a null result is
				// still passed to the control.
				var info = LocalPlayer.ActionContextInfo.ContextInfoList
				                      .FirstOrDefault(info => info.InfoGroup == _primaryContextInfoGroup
				                                           && info.DisplayStyle != PlayerActionContextInfoStyle.Hidden);
				if (info is not null)
					info.PrepareForDisplay(_detectableObjectContextInfo);
				
				
				_actionInfoControl.SetContextInfo(info);

				
				_itemName.text   = _detectableObjectContextInfo.DisplayName;
				_itemName.enabled = true;

				if (_detectableObjectContextInfo.HasDisplayIcon)
				{
					_itemIcon.sprite = _detectableObjectContextInfo.DisplayIcon;
					_itemIcon.gameObject.SetActive(true);
				}
				else
					_itemIcon.gameObject.SetActive(false);

				_suspiciousDetectable.ApplyState(_detectableObjectContextInfo.IsSuspicious);
				
				// Only the first context message is shown.
				if (_detectableObjectContextInfo.ContextMessages.Count > 0)
				{
					_contextMessage.text = _detectableObjectContextInfo.ContextMessages[0];
					_contextMessage.enabled = true;
					
					_contextMessageHandler.ApplyState(_detectableObjectContextInfo.HighlightMode);
				}
				else
				{
					// With no message to show, any running shake is completed so the text returns
					// to its base position.
					LeanTween.cancel(_visualFeedbackTween, true);
					_contextMessage.enabled = false;
				}

				DetectableHighlightManager.Highlight(_detectableObject, _detectableObjectContextInfo.HighlightMode);
			}
			else
			{
				_itemName.enabled = false;
				_itemIcon.gameObject.SetActive(false);
				_contextMessage.enabled = false;
				_actionInfoControl.gameObject.SetActive(false);
				
				// A target that is not visible stays stored but loses its highlight and all text.
				DetectableHighlightManager.Highlight(_detectableObject, 
				                                     DetectableHighlightMode.NoHighlight);
			}
		}

		private bool CanShowUI()
		{
			if (LocalPlayer == null || _detectableObject is null)
				return false;
			return true;
		}

		private void OnTryStartAbilityFailed(TryStartAbilityFailedEvent abilityFailed)
		{
			// Ignores the event while a shake runs or when it concerns another object.
			if (_visualFeedbackTween >= 0 || abilityFailed.DetectedObject != _detectableObject)
				return;

			var basePosition = _contextMessage.transform.localPosition;
			
			// Tweens a horizontal offset from -10 to 10 over 0.05 seconds, ping-ponging twice
			// around the position captured before the shake.
			_visualFeedbackTween = LeanTween.value(_contextMessage.gameObject, -10f, 10f, 0.05f)
			         .setEase(LeanTweenType.easeInOutSine)
			         .setLoopPingPong(2)
			         .setOnUpdate( x => {
				         _contextMessage.transform.localPosition = basePosition + Vector3.right * x;
			         })
			         .setOnComplete(() =>
			         {
				         _contextMessage.transform.localPosition = basePosition;
				         // Resetting to -1 lets the next failure start a new shake.
				         _visualFeedbackTween = -1;
			         })
			         .id;
		}
	}
}
