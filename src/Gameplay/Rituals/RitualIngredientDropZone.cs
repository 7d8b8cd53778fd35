/*
 * Shows the ritual offering zone, which appears only while a ritual is running or waiting to be
 * completed. It is tinted with the current god's colour and accepts only items tagged as ritual
 * ingredients. Game-state and god changes are cached and fed into UpdateDropZone, which runs the
 * appear or disappear animation on the transition and hooks up the item-changed pulse. Items
 * placed through PutDown go to the ItemDropArea, whose enter and exit events request god voice
 * lines while the zone is active.
 */
#region

using System;
using System.Collections.Generic;
using DistantLands.Lumen;
using Fusion;
using GodspearP.GTween;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations;
using Bralezo.Scripts.Utils;
using UnityEngine;

#endregion

namespace Bralezo.Scripts.Gameplay.Rituals
{
	/// <summary>
	/// Awake fetches this component and SetGod uses it to recolour the zone.
	/// </summary>
	[RequireComponent(typeof(GodColorSetterRenderer))]
	public class RitualIngredientDropZone : NetworkBehaviour, IDetectableObject, IPutDownLocation
	{
		[SerializeField] private GameObject _dropZoneVisual;
		[SerializeField] private SkinnedMeshRenderer _dropZoneMeshRenderer;

		[Space]
		[SerializeField]
		[Tooltip("Leave empty to hide the context info completely.")]
		private string _displayName = "Offerings";

		[SerializeField]
		private string _description = "Throw the ritual ingredients here.";

		[Header("Appear Tweens")]
		[SerializeField]
		private TweenData _dropZoneScaleAppearTween;

		[SerializeField]
		private TweenData _dropZoneColorAppearTween;

		[Header("Disappear Tweens")]
		[SerializeField]
		private TweenData _dropZoneScaleDisappearTween;

		[SerializeField]
		private TweenData _dropZoneColorDisappearTween;

		/// <summary>
		/// Gates detection by actors, voice-line requests and the ingredient pulse animation.
		/// </summary>
		private bool _dropZoneIsActive = false;
		/// <summary>
		/// Holds the appear and disappear tween ids, so a new transition can cancel the one still
		/// running before it starts.
		/// </summary>
		private List<int> _tweenIds = new();

		/// <summary>
		/// Both last-received values are cached because UpdateDropZone needs the god and the game
		/// state whenever either one changes.
		/// </summary>
		private Gods _lastReceivedGod;
		private GameStateManager.GameState _lastReceivedGameState;

		[Header("Ingredient Added Tweens")]
		[SerializeField]
		private ItemDropArea _itemDropArea;

		[SerializeField]
		private BaseSoundEvent _ingredientAddedSound;

		[SerializeField]
		private LeanTweenData _ingredientAddedTween_XZ;

		[SerializeField]
		private LeanTweenData _ingredientAddedTween_Y;

		/// <summary>
		/// Holds the ids of the ingredient pulse tweens, which are cancelled before the next pulse
		/// starts.
		/// </summary>
		[SerializeField]
		private List<int> _ingredientAddedTweenIds = new();


		public bool IsSpawned => IsValid;
		public NetworkBehaviourId NetworkBehaviourId => Id;

		public bool CanBeDetectedBy(ActorController actor) => _dropZoneIsActive;

		private bool CanAcceptIngredient(Item item)
		{
			if (item == null)
				return false;
			return item.Data.HasTag(ItemTag.RitualIngredient);
		}

		public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
		{
			// An empty display name hides the context info, but the name and description are still
			// filled in.
			contextInfo.IsVisible = !string.IsNullOrEmpty(_displayName);

			contextInfo.DisplayName = _displayName;
			contextInfo.ContextMessages.Add(_description);
		}

		private GodColorSetterRenderer _godColorSetter;


		private void Awake()
		{
			_godColorSetter = GetComponent<GodColorSetterRenderer>();
		}


		void Start()
		{
			SetupDropZone();
		}

		public void SetGod(Gods god)
		{
			// Gods.None leaves the current tint unchanged.
			if (god == Gods.None)
				return;

			_godColorSetter.UpdateColor(god);
		}

		private void OnEnable()
		{
			// Subscribing with invokeImmediately brings the zone in line with the current god and
			// game state as soon as it is enabled.
			GameManager.God.CurrentGod.Subscribe(OnGodChanged, invokeImmediately: true);
			GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateChanged, invokeImmediately: true);

			if (_itemDropArea == null)
				return;

			_itemDropArea.OnItemEnter += OnIngredientAdded;
			_itemDropArea.OnItemExit += OnIngredientRemoved;
		}

		private void OnDisable()
		{
			GameManager.God.CurrentGod.Unsubscribe(OnGodChanged);
			GameManager.Instance.GameStateManager.CurrentGameState.Unsubscribe(OnGameStateChanged);

			if (_itemDropArea == null)
				return;

			_itemDropArea.OnItemEnter -= OnIngredientAdded;
			_itemDropArea.OnItemExit -= OnIngredientRemoved;
			// Also removes the OnItemsChanged handler that UpdateDropZone adds, so a disabled zone
			// does not pulse.
			_itemDropArea.OnItemsChanged -= AddedIngredientToDropZone;
		}

		private void SetupDropZone()
		{
			// Starts in the hidden state, with alpha 0 and Y scale 0. The appear tween grows and
			// fades in from there. A MaterialPropertyBlock sets the alpha for this renderer
			// without changing the shared material.
			MaterialPropertyBlock matBlock = new MaterialPropertyBlock();
			_dropZoneMeshRenderer.GetPropertyBlock(matBlock);
			matBlock.SetFloat("_GeneralAlpha", 0);
			_dropZoneMeshRenderer.SetPropertyBlock(matBlock);

			_dropZoneVisual.transform.localScale = new Vector3(1f, 0f, 1f);
		}

		private void OnGodChanged(Gods god)
		{
			_lastReceivedGod = god;
			UpdateDropZone();
		}

		private void OnGameStateChanged(GameStateManager.GameState gameState)
		{
			_lastReceivedGameState = gameState;
			UpdateDropZone();
		}

		private void UpdateDropZone()
		{
			// The zone is active only in these two ritual states; any other state hides it.
			if (_lastReceivedGameState == GameStateManager.GameState.RitualInProgress ||
			    _lastReceivedGameState == GameStateManager.GameState.WaitingForPlayersToCompleteRitual)
			{
				// Runs only on the inactive-to-active transition, so repeated notifications in the
				// same state do not restart the animation.
				if (_dropZoneIsActive == false)
				{
					SetGod(_lastReceivedGod);
					DropZoneAppearTween();
					_dropZoneIsActive = true;

					_itemDropArea.OnItemsChanged -= AddedIngredientToDropZone; //Prevent double calls
					_itemDropArea.OnItemsChanged += AddedIngredientToDropZone;

					return;
				}
			}
			else
			{
				// Likewise, the zone hides only when it was active, and it stops reacting to item
				// changes at that point.
				if (_dropZoneIsActive)
				{
					_dropZoneIsActive = false;
					_itemDropArea.OnItemsChanged -= AddedIngredientToDropZone;

					DropZoneDisappearTween();
				}
			}
		}

		private void DropZoneAppearTween()
		{
			// Cancels the running transition first, so appear and disappear tweens never fight
			// over scale and alpha.
			CancelAllTweens(_tweenIds);

			_tweenIds.Add(LeanTween.scaleY(_dropZoneVisual, _dropZoneScaleAppearTween.EndValue, _dropZoneScaleAppearTween.Duration)
			                       .setEase(_dropZoneScaleAppearTween.Type).id);

			// Alpha is tweened from StartValue to EndValue and written to the _GeneralAlpha
			// property block on each update.
			_tweenIds.Add(LeanTween.value(gameObject, _dropZoneColorAppearTween.StartValue, _dropZoneColorAppearTween.EndValue, _dropZoneColorAppearTween.Duration)
			                       .setEase(_dropZoneColorAppearTween.Type)
			                       .setOnUpdate((float colorValue) =>
			                       {
				                       MaterialPropertyBlock matBlock = new MaterialPropertyBlock();
				                       _dropZoneMeshRenderer.GetPropertyBlock(matBlock);
				                       matBlock.SetFloat("_GeneralAlpha", colorValue);
				                       _dropZoneMeshRenderer.SetPropertyBlock(matBlock);
			                       }).id);
		}

		private void DropZoneDisappearTween()
		{
			// This mirrors DropZoneAppearTween but uses the disappear tween settings.
			CancelAllTweens(_tweenIds);

			_tweenIds.Add(LeanTween.scaleY(_dropZoneVisual, _dropZoneScaleDisappearTween.EndValue, _dropZoneScaleDisappearTween.Duration)
			                       .setEase(_dropZoneScaleDisappearTween.Type).id);

			_tweenIds.Add(LeanTween.value(gameObject, _dropZoneColorDisappearTween.StartValue, _dropZoneColorDisappearTween.EndValue, _dropZoneColorDisappearTween.Duration)
			                       .setEase(_dropZoneColorDisappearTween.Type)
			                       .setOnUpdate((float colorValue) =>
			                       {
				                       MaterialPropertyBlock matBlock = new MaterialPropertyBlock();
				                       _dropZoneMeshRenderer.GetPropertyBlock(matBlock);
				                       matBlock.SetFloat("_GeneralAlpha", colorValue);
				                       _dropZoneMeshRenderer.SetPropertyBlock(matBlock);
			                       }).id);
		}

		/// <summary>
		/// Plays the sound every time. While active, it snaps the scale to 1 and tweens blend shape
		/// 1 from 0 to 50 and the Y scale to 1.2 to make a pulse. While inactive, it keeps the zone
		/// flat at Y scale 0.
		/// </summary>
		private void AddedIngredientToDropZone(bool b)
		{
			_ingredientAddedSound.Play();

			// Stops any earlier pulse, so the new one starts from the snapped values.
			LeanTween.cancel(_ingredientAddedTweenIds);
			if (_dropZoneIsActive == true)
			{
				_dropZoneVisual.transform.localScale = new Vector3(1, 1f, 1);
				_dropZoneMeshRenderer.SetBlendShapeWeight(1, 0); //Close fire opening

				_ingredientAddedTweenIds.Add(LeanTween.value(gameObject, 0, 50f, _ingredientAddedTween_XZ.Duration)
				                                      .setEase(_ingredientAddedTween_XZ.AnimationCurve)
				                                      .setOnUpdate((float value) =>
				                                      {
					                                      _dropZoneMeshRenderer.SetBlendShapeWeight(1, value);
				                                      }).id);

				_ingredientAddedTweenIds.Add(LeanTween.scaleY(_dropZoneVisual, 1.2f, _ingredientAddedTween_Y.Duration)
				                                      .setEase(_ingredientAddedTween_Y.AnimationCurve).id);
			}
			else
			{
				_dropZoneVisual.transform.localScale = new Vector3(1f, 0, 1f);
			}
		}

		private void OnIngredientAdded(Item item)
		{
			// Voice lines are requested only while the zone is active.
			if (_dropZoneIsActive == true)
			{
				RitualGodVoiceLineReactor.RequestVoiceLine(GameManager.God.CurrentGod, RitualGodVoiceLineReaction.IngredientAdded);
			}
		}

		private void OnIngredientRemoved(Item item)
		{
			if (_dropZoneIsActive == true)
			{
				RitualGodVoiceLineReactor.RequestVoiceLine(GameManager.God.CurrentGod, RitualGodVoiceLineReaction.IngredientRemoved);
			}
		}

		/// <summary>
		/// Cancels every listed tween and empties the list, so the ids are not cancelled twice.
		/// </summary>
		private void CancelAllTweens(List<int> tweenIds)
		{
			foreach (var id in tweenIds)
			{
				LeanTween.cancel(id);
			}

			tweenIds.Clear();
		}

		/// <summary>
		/// Rejects null items and any item without the RitualIngredient tag.
		/// </summary>
		public bool CanPutDown(Item item, PutDownItemAction putDownItemAction) => CanAcceptIngredient(item);

		public void Preview(Item item, Transform previewModel)
		{
			// The preview model sits exactly where the drop area will place the item.
			previewModel.position = _itemDropArea.DropPosition;
			previewModel.rotation = _itemDropArea.DropRotation;
		}

		public void PutDown(Item item)
		{
			// The pulse plays before the item is handed to the drop area.
			AddedIngredientToDropZone(true);
			_itemDropArea.DropItem(item.gameObject);
		}
	}
}
