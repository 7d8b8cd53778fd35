/*
 * Keeps a money total and shows it as "Money: n" in a TextMeshPro label. Each AddMoney or
 * RemoveMoney call changes the total, then starts a scale pulse on the label and a tween that
 * counts the displayed number from the last shown value to the new total. _currentShowingAmount
 * carries that shown value between calls.
 */
using GodspearP.GTween;
using Bralezo.Scripts.Utils;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI
{
    public class Money : SingletonMonoBehaviour<Money>
    {
        [SerializeField] private int _moneyAmount;
        [SerializeField] private TextMeshProUGUI _moneyText;
        [SerializeField] private float _moneyScaleUpScale = 1.1f;
        [SerializeField] private float _moneyScaleDuration = 0.2f;
        [SerializeField] private float _moneyTextChangeDuration = 0.5f;
        private int _currentShowingAmount;

        protected override void OnAwake()
        {
            // The starting amount is displayed directly, without animation.
            this._currentShowingAmount = this._moneyAmount;
            this._moneyText.text = "Money: " + this._moneyAmount;

            this.Invoke("AddTest", 5);
            this.Invoke("RemoveTest", 8);
        }

        private void AddTest()
        {
            this.AddMoney(200);
        }

        private void RemoveTest()
        {
            this.RemoveMoney(300);
        }

        public void AddMoney(int amount)
        {
            this._moneyAmount += amount;
            this.DoMoneyAnimation();
            this.DoTextAnim();
        }

        public void RemoveMoney(int amount)
        {
            this._moneyAmount -= amount;

            // The total is floored at zero; for example, 100 minus 300 leaves 0.
            if (this._moneyAmount < 0)
            {
                this._moneyAmount = 0;
            }

            this.DoMoneyAnimation();
            this.DoTextAnim();
        }

        public void DoMoneyAnimation()
        {
            LeanTween.value(from: 1f,
                            to: this._moneyScaleUpScale,
                            time: this._moneyScaleDuration)
                     .setOnUpdate(value =>
                      {
                          this._moneyText.transform.localScale = Vector3.one * value;
                      })
                     .setLoopPingPong(1);
        }

        private void DoTextAnim()
        {
            // Counting starts from the value last shown, so a change made mid-count continues from
            // the displayed number. The (int) cast truncates, so 150.7 shows as 150.
            LeanTween.value(from: this._currentShowingAmount,
                            to: this._moneyAmount,
                            time: this._moneyTextChangeDuration)
                     .setOnUpdate(value =>
                      {
                          this._currentShowingAmount = (int)value;
                          this._moneyText.text = "Money: " + (int)value;
                      });
        }
    }
}
