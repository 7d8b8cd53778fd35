/*
 * Gives feedback for each MoneyAddedVisually from the sibling GrillFuel: it plays a flare-up sound
 * and the money-added animation right away, then spawns every effect prefab at the money's
 * position after _effectDelay seconds. GrillFuel raises that event only inside its RPC, so these
 * effects play on the peer where the RPC runs.
 */
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Gameplay.Inventory;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    /// <summary>
    /// Adds visual feedback when money is added to the grill.
    /// </summary>
    [RequireComponent(typeof(GrillFuel))] // easier to just do this than find the grill when I need it
    public class GrillFuelMoneyEffect : MonoBehaviour
    {
        [SerializeField]
        private AnimationSequence _moneyAddedAnimation;
        [SerializeField]
        private GameObject[] _effectPrefabs;

        [SerializeField]
        private float _effectDelay;

        [SerializeField]
        BaseSoundEvent _grillFlareUpSound;
        
        private GrillFuel _grillFuel;

        private void Awake()
        {
            // RequireComponent guarantees that the GrillFuel is on the same object.
            _grillFuel = GetComponent<GrillFuel>();
            _grillFuel.MoneyAddedVisually += _grillFuel_MoneyAddedVisually;
            
            _moneyAddedAnimation.InitialSetup(gameObject, this);
        }

        private void OnDestroy()
        {
            _grillFuel.MoneyAddedVisually -= _grillFuel_MoneyAddedVisually;
        }

        private void _grillFuel_MoneyAddedVisually(Vector3 moneyPosition)
        {
            _grillFlareUpSound.Play();
            
            
            // The delayed call is tied to this gameObject; each prefab instance is spawned
            // unparented with no rotation.
            GodspearP.GTween.LeanTween.delayedCall(gameObject,_effectDelay, () =>
            {
                foreach (var prefab in _effectPrefabs)
                {
                    Instantiate(prefab, moneyPosition, Quaternion.identity);
                }
            });
            _moneyAddedAnimation.Animate(null);
        }
    }
}
