/*
 * Drives the ritual HUD panel. It shows the active god's icon, the current ritual's name and one
 * requirement row per needed item, and it fades the panel in only during the ritual-in-progress
 * game state. Four subscriptions made in OnEnable feed it: ritual changes rebuild the rows, god
 * changes swap the icon and fire one of two UnityEvents, and game-state changes set visibility and
 * clear the appeared flag. The first ritual with data after each return to ritual selection plays
 * a one-time entrance animation. _hasAppeared and _isRitualInProgress are shared between the
 * handlers and the tween callbacks, so late fade updates cannot raise alpha outside a ritual.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Utils;
using GodspearP.GTween;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.UI
{
    /// <summary>
    /// Order 100 makes Unity run this component's Awake and OnEnable after scripts left at the
    /// default order of 0.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public class GodInfoListener : MonoBehaviour
    {
        [SerializeField] private bool _useFixedGod;
        [SerializeField] private Gods _fixedGod;
        [SerializeField] private bool _useFixedRitualConfig;
        [SerializeField] private RitualConfiguration _fixedRitualConfig;
        [Space]
        [SerializeField] private Image _godIcon;
        [SerializeField] private TMP_Text _ritualName;
        [SerializeField] private RitualRequirement _requirementTemplate;
        [SerializeField] private UnityEvent _onNoGodActive;
        [SerializeField] private UnityEvent _onGodActive;
        /// <summary>
        /// Pool of requirement rows built from _requirementTemplate in Awake. UpdateRitual requests
        /// rows from it with Get and clears them with Reset.
        /// </summary>
        private ControlList<RitualRequirement> _requirements;

        [SerializeField] private CanvasGroup _parentCanvasGroup;
        [SerializeField] private Transform _tweenParent;
        [SerializeField] private bool _doAppearTween;
        [SerializeField] private LeanTweenData _movementTweenData;
        [SerializeField] private LeanTweenData _scaleTweenData;
        /// <summary>
        /// Holds the scale tween's id until scaling completes, then the follow-up move tween's id,
        /// so cancelling it in AppearTween stops whichever stage is running.
        /// </summary>
        private int _tweenId;
        /// <summary>
        /// Id of the delayed alpha fade. It is cancelled when a new entrance starts and whenever
        /// the state leaves RitualInProgress.
        /// </summary>
        private int _visibilityTweenId;
        /// <summary>
        /// Set once the entrance has played for the current ritual; only entering RitualSelection
        /// clears it.
        /// </summary>
        private bool _hasAppeared;
        private bool _isRitualInProgress;

        private void Awake()
        {
            this._requirements = new ControlList<RitualRequirement>(this._requirementTemplate);
        }

        private void OnEnable()
        {
            GameManager.Ritual.ActiveRuntimeRitual.Subscribe(this.UpdateRitual);
            GameManager.God.CurrentGod.Subscribe(this.UpdateGod);
            GameManager.Instance ! .GameStateManager.CurrentGameState.Subscribe(this.UpdateVisibleState);
            GameManager.Instance ! .GameStateManager.CurrentGameState.Subscribe(this.ResetAppearedStatus);
        }

        private void OnDisable()
        {
            // With no GameManager instance the property chains below would throw, so unsubscribing
            // is skipped.
            if (GameManager.Instance == null)
            {
                return;
            }

            GameManager.Ritual.ActiveRuntimeRitual.Unsubscribe(this.UpdateRitual);
            GameManager.God.CurrentGod.Unsubscribe(this.UpdateGod);
            GameManager.Instance ! .GameStateManager.CurrentGameState.Unsubscribe(this.UpdateVisibleState);
            GameManager.Instance ! .GameStateManager.CurrentGameState.Unsubscribe(this.ResetAppearedStatus);
        }

        private void UpdateRitual(RuntimeRitual runtimeRitual)
        {
            // No runtime ritual: the panel gets placeholder text and no rows, and it is hidden.
            if (runtimeRitual == null)
            {
                if (this._ritualName != null)
                {
                    this._ritualName ! .text = "...";
                }

                this._requirements! .Reset();
                this._parentCanvasGroup.alpha = 0f;

                return;
            }

            // Tests the Ritual reference through its implicit bool conversion before any ritual
            // data is read.
            if (runtimeRitual.Ritual)
            {
                // The entrance runs only for the first ritual update with data; later updates just
                // refresh the text and the rows.
                if (!this._hasAppeared)
                {
                    this.AppearTween();

                    this._hasAppeared = true;
                }

                if (this._ritualName != null)
                {
                    this._ritualName ! .text = runtimeRitual.Ritual.RitualName;
                }

                using ControlList<RitualRequirement> .ControlListUpdateScope scope = this._requirements! .UpdateScope;

                // The using declaration disposes the update scope when the method returns, which
                // is after every row below has been requested.
                List<RitualItem>? requirementList = runtimeRitual.GetRequirements();
                if (requirementList != null)
                {
                    foreach (RitualItem requirement in requirementList)
                    {
                        // Pairs each requirement with the collected ingredient that has the same
                        // ItemData. When none has been added yet, a new RitualItem with count 0 is
                        // used, so the row starts from zero.
                        RitualItem ingredient = runtimeRitual.CurrentIngredients.Find(x => x.ItemData == requirement.ItemData) ??
                                                new RitualItem(requirement.ItemData, 0);

                        this._requirements.Get().Show(requirement, ingredient);
                    }
                }
            }
            else
            {
                if (this._ritualName != null)
                {
                    this._ritualName ! .text = "...";
                }

                this._requirements! .Reset();
                // A runtime ritual without ritual data leaves the panel fully visible with
                // placeholder text and no rows, unlike the null case above, which hides it.
                this._parentCanvasGroup.alpha = 1f;
            }
        }

        private void UpdateGod(Gods god)
        {
            if (this._godIcon != null)
            {
                // The sprite lookup runs before the None check, so GodSprites needs an entry for
                // every god passed here, Gods.None included.
                this._godIcon ! .sprite = GameHUD.Instance! .GodSprites[god];
            }

            if (god != Gods.None)
            {
                this._onGodActive?.Invoke();
            }
            else
            {
                this._onNoGodActive?.Invoke();
            }
        }

        private void UpdateVisibleState(GameStateManager.GameState gameState)
        {
            // Cached for the fade tween's update callback, which checks it on every step.
            this._isRitualInProgress = gameState == GameStateManager.GameState.RitualInProgress;

            if (!this._isRitualInProgress)
            {
                // Leaving the ritual state stops any pending fade and hides the panel at once.
                LeanTween.cancel(this._visibilityTweenId);
                this._parentCanvasGroup.alpha = 0f;

                return;
            }

            // Re-entering the ritual state after the entrance has played restores full alpha
            // immediately. Before that, the delayed fade in AppearTween raises alpha instead.
            if (this._hasAppeared)
            {
                this._parentCanvasGroup.alpha = 1f;
            }
        }

        /// <summary>
        /// Plays the entrance. After a 2 s delay, the panel fades in over half the scale duration
        /// while its parent scales to one. If _doAppearTween is set, the parent then moves back to
        /// its local origin 0.4 s after scaling completes.
        /// </summary>
        private void AppearTween()
        {
            LeanTween.cancel(this._tweenId);

            this._parentCanvasGroup.alpha = 0f;

            if (this._doAppearTween)
            {
                // Offsets the parent by a fraction of the screen size before it moves home; on a
                // 1920x1080 screen this is about (914.3, -514.3, 0).
                this._tweenParent.localPosition = new Vector3(x: Screen.width / 2.1f,
                                                              y: -Screen.height / 2.1f,
                                                              z: 0);
            }

            LeanTween.cancel(this._visibilityTweenId);
            this._visibilityTweenId = LeanTween.value(go: this.gameObject,
                                                      from: 0f,
                                                      to: 1f,
                                                      time: this._scaleTweenData.Duration / 2)
                                              .setOnUpdate(val =>
                                               {
                                                   // The fade writes alpha only while a ritual is in
                                                   // progress, so a fade that finishes after the state
                                                   // changes leaves the panel hidden.
                                                   if (this._isRitualInProgress)
                                                   {
                                                       this._parentCanvasGroup.alpha = val;
                                                   }
                                               })
                                              .setDelay(2f)
                                              .id;

            // Scaling starts from whatever localScale the parent currently has and ends at one.
            this._tweenId = LeanTween.scale(gameObject: this._tweenParent.gameObject,
                                            to: Vector3.one,
                                            time: this._scaleTweenData.Duration)
                                     .setData(data: this._scaleTweenData)
                                     .setOnComplete(delegate
                                      {
                                          if (this._doAppearTween)
                                          {
                                              // Reuses _tweenId so that a later AppearTween
                                              // cancels the move as well.
                                              this._tweenId = LeanTween.moveLocal(gameObject: this._tweenParent.gameObject,
                                                                                  to: Vector3.zero,
                                                                                  time: this._movementTweenData.Duration)
                                                                       .setData(data: this._movementTweenData)
                                                                       .setDelay(0.4f)
                                                                       .id;
                                          }
                                      })
                                     .setDelay(2f)
                                     .id;
        }

        private void ResetAppearedStatus(GameStateManager.GameState gameState)
        {
            // Only entering ritual selection rearms the entrance; other states leave the flag
            // unchanged.
            if (gameState == GameStateManager.GameState.RitualSelection)
            {
                this._hasAppeared = false;
            }
        }
    }
}
