/*
 * Drives the grill fuel HUD from grill events. Awake sets up every animation sequence, then
 * subscribes to the fuel, burning, empty and kill-sequence events on GameManager.Grill, plus the
 * divider's passed event. Paired handlers cancel both animations of a pair before playing one, so
 * only the latest state animates. Fuel changes resize the bar and its divider spacing.
 * Kill-sequence time fills the empty-timer bar and the countdown text.
 */
using GodspearP.TweeningAnimations;
using GodspearP.UIElements;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    public class GrillFuelBar : MonoBehaviour
    {
        [SerializeField]
        private UIBar _bar;
        [SerializeField]
        private UIBar _emptyTimerBar;
        [SerializeField]
        private UIBarDivider _barDivider;
        [SerializeField]
        private TMP_Text _countdownText;

        [SerializeField]
        private AnimationSequence _moneyAddedAnimation;
        [SerializeField]
        private AnimationSequence _moneyReachedDividerAnimation;
        [SerializeField]
        private AnimationSequence _startedBurningAnimation;
        [SerializeField]
        private AnimationSequence _stoppedBurningAnimation;
        [SerializeField]
        private AnimationSequence _grillEmptyAnimation;
        [SerializeField]
        private AnimationSequence _grillNoLongerEmptyAnimation;
        [SerializeField]
        private AnimationSequence _grillEmptyLoopingAnimation;

        [SerializeField]
        private float fuelDivisionGap;

        private void Awake()
        {
            // Sequences are initialised before any handler is subscribed, because every handler
            // calls Cancel or Animate on them.
            _moneyAddedAnimation.InitialSetup(gameObject, this);
            _moneyReachedDividerAnimation.InitialSetup(gameObject, this);

            _stoppedBurningAnimation.InitialSetup(gameObject, this);
            _startedBurningAnimation.InitialSetup(gameObject, this);

            _grillEmptyAnimation.InitialSetup(gameObject, this);
            _grillNoLongerEmptyAnimation.InitialSetup(gameObject, this);
            _grillEmptyLoopingAnimation.InitialSetup(gameObject, this);

            // Without a grill at Awake, only the divider event is wired and the bar never receives
            // fuel updates.
            if (GameManager.Grill != null)
            {
                GameManager.Grill.Fuel.FuelChanged += Fuel_FuelChanged;
                GameManager.Grill.Fuel.IsBurningChanged += Fuel_IsBurningChanged;
                GameManager.Grill.Fuel.IsEmptyChanged += Fuel_IsEmptyChanged;
                GameManager.Grill.KillSequence.KillSequenceTimeChanged += KillSequence_KillSequenceTimeChanged;
            }
            _barDivider.ValuePassedDivider += BarDivider_ValuePassedDivider;
        }

        private void OnDestroy()
        {
            if (GameManager.Grill != null)
            {
                GameManager.Grill.Fuel.FuelChanged -= Fuel_FuelChanged;
                GameManager.Grill.Fuel.IsBurningChanged -= Fuel_IsBurningChanged;
                GameManager.Grill.Fuel.IsEmptyChanged -= Fuel_IsEmptyChanged;
                GameManager.Grill.KillSequence.KillSequenceTimeChanged -= KillSequence_KillSequenceTimeChanged;
            }
        }

        private void Fuel_IsBurningChanged(GrillBurningChangedArgs args)
        {
            // Both are cancelled so a quick on/off flip cannot leave the earlier animation running
            // alongside the new one; IsSilentChange is forwarded unchanged to Animate.
            _stoppedBurningAnimation.Cancel();
            _startedBurningAnimation.Cancel();

            if (args.IsBurning)
            {
                _startedBurningAnimation.Animate(null, args.IsSilentChange);
            }
            else
            {
                _stoppedBurningAnimation.Animate(null, args.IsSilentChange);
            }
        }

        private void Fuel_IsEmptyChanged(GrillEmptyChangedArgs args)
        {
            _grillEmptyAnimation.Cancel();
            _grillNoLongerEmptyAnimation.Cancel();

            if (args.CurrentEmptyState)
            {
                _grillEmptyAnimation.Animate(null, args.IsSilentChange);

                // The looping animation keeps running until a later not-empty event stops it.
                _grillEmptyLoopingAnimation.AnimateRepeated();
            }
            else
            {
                _grillNoLongerEmptyAnimation.Animate(null, args.IsSilentChange);
                // The empty-timer bar is reset to full, so the next empty period starts from a
                // full countdown.
                _emptyTimerBar.SetValue(1, 1);

                _grillEmptyLoopingAnimation.StopAnimating();
            }
        }

        private void Fuel_FuelChanged(GrillFuelChangedArgs args)
        {
            SetFuel(args);
        }

        private void KillSequence_KillSequenceTimeChanged(KillSequenceTimeChangedArgs args)
        {
            // Example: CurrentTime 7.2 of MaxTime 10 gives a 0.72 fill, and CeilToInt shows "8",
            // so the text reads 1 until the time actually reaches 0.
            float timePercentage = args.CurrentTime / args.MaxTime;

            _emptyTimerBar.SetValue(timePercentage, 1, args.IsSilentChange);
            _countdownText.text = Mathf.CeilToInt(args.CurrentTime).ToString();
        }

        private void BarDivider_ValuePassedDivider()
        {
            // Cancelling first restarts the animation from the beginning when several divider
            // crossings happen in a row.
            _moneyReachedDividerAnimation.Cancel();
            _moneyReachedDividerAnimation.Animate();
        }

        public void SetFuel(GrillFuelChangedArgs args)
        {
            // Only gains trigger the money animation; a zero or negative change just moves the
            // bar.
            if (args.FuelChangeAmount > 0)
            {
                MoneyAdded();
            }

            _bar.SetValue(args.FuelAmount, args.MaxFuelAmount, false);
            // Divider spacing is a fraction of the bar: a gap of 25 with a max of 100 gives 0.25,
            // which is one mark per quarter.
            _barDivider.SetupDivision(fuelDivisionGap / args.MaxFuelAmount);
        }

        public void MoneyAdded()
        {
            _moneyAddedAnimation.Cancel();
            _moneyAddedAnimation.Animate();
        }
    }
}
