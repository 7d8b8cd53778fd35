/*
 * Shows one row of the rebinding panel: the action's label, its current shortcut, a reset button
 * and a conflict warning. The panel calls SetContent first, so the button can record whether
 * anything it shows has changed. It then calls Appear for a full staggered entrance, or ShowUpdate
 * to animate only the rows that changed. Every animation runs as a LeanTween delayed call tied to
 * this game object, so cancelling tweens on the object drops any appearance that has not run yet.
 */
using Bralezo.Scripts.Gameplay;

using GodspearP.GTween;
using GodspearP.UIElements;

using TMPro;

using UnityEngine;


namespace Bralezo.Scripts.Input.ControlRebinding.UI
{
    public class ControlRebindButton : MonoBehaviour
    {
        #region Fields

        [SerializeField] private TMP_Text _actionLabel;
        [SerializeField] private TMP_Text _shortcutText;
        [SerializeField] private ClickableElement _rebindButton;
        [SerializeField] private AppearableElement _resetButtonContainer;
        [SerializeField] private ClickableElement _resetButton;
        [SerializeField] private GameObject _conflictWarning;
        
        /// <summary>
        /// Fetched in Awake, so this game object must carry an AppearableElement.
        /// </summary>
        private AppearableElement _appearable;
        /// <summary>
        /// Reused on every shortcut refresh; ReadMetadata clears it and fills it again each time.
        /// </summary>
        private readonly InputControlMetadata _controlMetadata = new InputControlMetadata();
        /// <summary>
        /// The override and conflict flags are kept between calls so SetContent can compare them
        /// with the new values.
        /// </summary>
        private bool _hasOverrides;
        private bool _hasConflicts;
        
        #endregion
        
        #region Properties

        public ClickableElement RebindButton => this._rebindButton;
        public ClickableElement ResetButton => this._resetButton;
        public InputActionConfig InputAction { get; private set; }
        public bool WasModified { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Runs before any Appear or ShowUpdate call can use the cached element.
        /// </summary>
        private void Awake()
        {
            this._appearable = this.GetComponent<AppearableElement>();
        }

        /// <summary>
        /// Drops any pending delayed appearance so it cannot fire while the row is inactive.
        /// </summary>
        private void OnDisable()
        {
            LeanTween.cancel(this.gameObject);
        }

        public void SetContent(InputActionConfig inputAction, bool hasOverrides, bool hasConflicts)
        {
            // On the first call InputAction is still null, so any non-null config marks the row as
            // modified.
            this.WasModified = inputAction != this.InputAction || hasOverrides != this._hasOverrides || hasConflicts != this._hasConflicts;
            
            this.InputAction = inputAction;
            this._hasOverrides = hasOverrides;
            this._hasConflicts = hasConflicts;

            var prevText = this._actionLabel.text;
            this._actionLabel.text = inputAction.Label;
            // Also counts a change of label text, e.g. the same config whose Label string was
            // edited.
            this.WasModified |= prevText != this._actionLabel.text;
            
            prevText = this._shortcutText.text;
            // UpdateShortcut returns early for a null config, so the shortcut text stays as it was
            // and counts as unchanged.
            this.UpdateShortcut(inputAction);
            this.WasModified |= prevText != this._shortcutText.text;
            
            this._conflictWarning.SetActive(hasConflicts);
        }

        /// <summary>
        /// Resets the row and its reset container to hidden, then brings them back in sequence. The
        /// reset button follows the row by 0.1 s, so a row with a 0.05 s delay shows its reset
        /// button at 0.15 s.
        /// </summary>
        public void Appear(float appearDelay)
        {
            this.gameObject.SetActive(true);
            this._appearable.Disappear(true);
            // Cancels before scheduling, so repeated calls never stack several pending
            // appearances.
            LeanTween.cancel(this.gameObject);
            
            LeanTween.delayedCall(this.gameObject, appearDelay, () => 
            {
                this._appearable.Appear();
            });

            if (this._hasOverrides)
            {
                this._resetButtonContainer.Disappear(true);
                LeanTween.delayedCall(this.gameObject, appearDelay + 0.1f, () => 
                {
                    this._resetButtonContainer.Appear();
                });   
            }
            else
            {
                // Rows without overrides keep the reset button hidden.
                this._resetButtonContainer.Disappear(false);
            }
        }

        /// <summary>
        /// With animate false the row is not hidden again, and only the reset container is switched
        /// on or off at once; this keeps unchanged rows steady during a refresh.
        /// </summary>
        public void ShowUpdate(float delay, bool animate)
        {
            this.gameObject.SetActive(true);
            if (animate)
            {
                this._appearable.Disappear(true);
                LeanTween.cancel(this.gameObject);
            
                LeanTween.delayedCall(this.gameObject, delay, () => 
                {
                    this._appearable.Appear();
                });

                if (this._hasOverrides)
                {
                    this._resetButtonContainer.Disappear(true);
                    LeanTween.delayedCall(this.gameObject, delay + 0.1f, () => 
                    {
                        this._resetButtonContainer.Appear();
                    });   
                }
                else
                {
                    this._resetButtonContainer.Disappear(false);
                }
            }
            else
            {
                if (this._hasOverrides)
                {
                    this._resetButtonContainer.Appear();
                }
                else
                {
                    this._resetButtonContainer.Disappear(false);
                }
            }
        }

        /// <summary>
        /// Builds the shortcut text from the binding of the current control scheme, through
        /// InputManager.ReadMetadata.
        /// </summary>
        private void UpdateShortcut(InputActionConfig inputActionConfig)
        {
            if (inputActionConfig == null)
            {
                return;
            }
            
            GameManager.Input.ReadMetadata(inputActionConfig, this._controlMetadata);

            // The label is empty or null when no binding matches, because ReadMetadata clears the
            // metadata before it can return early.
            this._shortcutText.text = this._controlMetadata.Label;
        }

        #endregion
    }
}
