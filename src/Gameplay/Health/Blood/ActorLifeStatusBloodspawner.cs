/*
 * On the state-authority peer, the actor leaving the Alive state network-spawns a random number of
 * blood puddles around a point. Death always qualifies. Knockout qualifies only when the
 * requester's ItemHitKnockoutActor allows it, and certain locations veto both. The count is scaled
 * by player count, a shared settings multiplier and the per-event multiplier. Each puddle position
 * is a random point in a circle, kept only if a linecast from the origin meets no wall layer.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Utils.Configuration;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Health.Blood
{
    [RequireComponent(typeof(ActorLifeStatus))]
    public class ActorLifeStatusBloodspawner : NetworkBehaviour
    {
        [SerializeField]
        private GameObject _bloodPrefab;
        [SerializeField]
        private Transform _bloodSpawnTransform;
        [SerializeField]
        private float _bloodSpawnRadius;
        [SerializeField]
        private Vector2Int _minMaxBloodSpawnAmount;

        [SerializeField]
        private LayerMaskVariable _wallLayers;

        /// <summary>
        /// At least one position attempt always runs before the fallback to the origin.
        /// </summary>
        [SerializeField, Min(1)]
        private int _maxSpawnPositionAttempts = 10;
        [SerializeField]
        private float _linecastHeightOffset = 0.15f;
        [SerializeField, Min(0)]
        private float _debugDrawDuration = 2f;
        [SerializeField]
        private bool _debugDrawSpawnChecks;

        private ActorLifeStatus _lifeStatus;

        private void Awake()
        {
            // Cache
            _lifeStatus = GetComponent<ActorLifeStatus>();

            // Subscribe
            _lifeStatus.LifeStateChangedLocal += LifeStatus_LifeStateChangedLocal;
        }

        private void OnDestroy()
        {
            // Unsubscribe
            _lifeStatus.LifeStateChangedLocal -= LifeStatus_LifeStateChangedLocal;
        }

        private void LifeStatus_LifeStateChangedLocal(LifeStateChangedData args)
        {
            // Only the state authority spawns, which keeps each peer's copy of the event from
            // spawning its own puddles.
            if (!HasStateAuthority || args.LifeState == LifeState.Alive)
            {
                return;
            }

            // If the requester can't be found, no blood spawns, even on death.
            if (!Runner.TryFindObject(args.RequesterId, out NetworkObject requester))
            {
                return;
            }

            bool shouldSpawnBlood = false;

            if (args.LifeState == LifeState.Dead)
            {
                shouldSpawnBlood = true;
            }
            else if (args.LifeState == LifeState.KnockedOut)
            {
                // GetComponentInParent searches the requester object and its parents, so the
                // component can sit higher in the requester's hierarchy.
                ItemHitKnockoutActor knockoutComponent = requester.GetComponentInParent<ItemHitKnockoutActor>();
                if (knockoutComponent != null)
                {
                    shouldSpawnBlood = knockoutComponent.SpawnBloodOnKnockout;
                }
            }

            // Actors that are not ILocationAware skip this location veto entirely.
            if (_lifeStatus.Actor is ILocationAware locationAware && !ShouldSpawnBloodInLocation(locationAware.Location.Value))
            {
                shouldSpawnBlood = false;
            }

            if (shouldSpawnBlood)
            {
                SpawnBlood(args.BloodSpawnMultiplier);
            }
        }

        /// <summary>
        /// Prevent blood spawning in locations where there might be effects problems such as
        /// Ritual room and Shack, where the depth wall is close to the player's spawn position
        /// </summary>
        private bool ShouldSpawnBloodInLocation(Location location)
        {
            return location != Location.RitualRoom && location != Location.RitualRoomHallway && location != Location.Shack;
        }
        
        public void SpawnBlood(float bloodSpawnMultiplier)
        {
            // Two or fewer players halves the count; for example, a DifficultyPlayerCount of 2
            // gives 0.5.
            float playerCountMultiplier = GameManager.DifficultyPlayerCount > 2 ? 1f : 0.5f;
            
            // The integer Random.Range excludes its maximum, so the +1 makes y inclusive. Example:
            // x=2, y=4, a roll of 3, multipliers 0.5, 1 and 1 gives 1.5, which ceils to 2 puddles.
            // A product of zero or less spawns nothing.
            int bloodSpawnAmount = Mathf.CeilToInt(
                Random.Range(_minMaxBloodSpawnAmount.x, _minMaxBloodSpawnAmount.y + 1) 
                * playerCountMultiplier 
                * GameManager.Settings.SharedGameValues.BloodSpawnMultiplier
                * bloodSpawnMultiplier);

            for (int i = 0; i < bloodSpawnAmount; i++)
            {
                SpawnIndividualBloodPuddle();
            }
        }

        private void SpawnIndividualBloodPuddle()
        {
            Runner.Spawn(
                _bloodPrefab,
                GetRandomSpawnPosition(),
                GetRandomSpawnRotation());
        }

        private Vector3 GetRandomSpawnPosition()
        {
            // Without an assigned spawn transform, the actor's own position is the centre.
            Vector3 origin = _bloodSpawnTransform != null ? _bloodSpawnTransform.position : transform.position;

            for (int attempt = 0; attempt < _maxSpawnPositionAttempts; attempt++)
            {
                // Generate the XZ offset
                Vector2 randomCircle = Random.insideUnitCircle * _bloodSpawnRadius;
                Vector3 horizontalOffset = new(randomCircle.x, 0f, randomCircle.y);

                // Create the candidate position at the same vertical height as origin
                Vector3 candidatePosition = new(
                    origin.x + horizontalOffset.x,
                    origin.y,  // Use origin height
                    origin.z + horizontalOffset.z
                );

                // Perform linecast from origin to candidate position with slight height offset
                Vector3 fromPos = origin;
                // Only the linecast end is lifted by _linecastHeightOffset; the returned candidate
                // stays at the origin's height.
                Vector3 toPos = candidatePosition + Vector3.up * _linecastHeightOffset;

                bool hitWall = Physics.Linecast(fromPos, toPos, _wallLayers.Value, QueryTriggerInteraction.Ignore);

                if (_debugDrawSpawnChecks)
                {
                    Debug.DrawLine(fromPos, toPos, hitWall ? Color.red : Color.green, _debugDrawDuration);

                    // Draw from final height to ground
                    if (!hitWall)
                    {
                        Debug.DrawLine(toPos, candidatePosition, Color.blue, _debugDrawDuration);
                    }
                }

                // If no wall hit, return the position
                if (!hitWall)
                {
                    return candidatePosition;
                }
            }

            // Fallback: return origin if all attempts hit walls
            return origin;
        }

        private Quaternion GetRandomSpawnRotation()
        {
            // Only yaw is randomised, so the prefab keeps its upright orientation.
            return Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
        }
    }
}
