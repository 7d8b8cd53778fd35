/*
 * Adapts UCC's network object pool to Fusion. An object counts as network-spawned when it carries
 * a NetworkObject that is in the simulation. To spawn, the pool spawns the prefab through the
 * active runner at the local instance's pose. On a later network update it copies transform,
 * rigidbody and trajectory state across, then destroys or deactivates the local instance. To
 * destroy, it despawns simulated network objects and hands anything else to ObjectPoolBase. The
 * runner is looked up lazily and cached.
 */
using Fusion;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;
using Opsive.Shared.Game;
using Opsive.UltimateCharacterController.Networking.Game;
using Opsive.UltimateCharacterController.Objects;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.FusionUCCFacade
{
    public class FusionObjectPool : NetworkObjectPool
    {
        /// <summary>
        /// Filled on the first successful lookup. While no active runner is found it stays null, so
        /// every spawn or destroy retries the lookup.
        /// </summary>
        private NetworkRunner _runner;
        protected override bool SpawnedWithPoolInternal(GameObject obj)
        {
            return obj.TryGetComponent(out NetworkObject networkObject) && networkObject.IsInSimulation;
        }

        protected override void NetworkSpawnInternal(GameObject original, GameObject localInstance, bool sceneObject)
        {
            if (_runner == null && !NetworkUtils.TryGetActiveRunner(out _runner))
            {
                Debug.LogError("Can't find active runner!");
                return;
            }
            
            // Spawned at the local instance's position and rotation at call time; the local
            // instance keeps existing until the scheduled transfer runs.
            var spawned = _runner.Spawn(original, localInstance.transform.position, localInstance.transform.rotation);
            
            // Because the copy is deferred to a network update, it captures the local instance's
            // state at that later point, not at spawn time.
            TaskScheduler.ScheduleNetworkUpdate(() => TransferPhysics(localInstance, spawned), false);
        }

        private void TransferPhysics(GameObject localInstance, NetworkObject networkedInstance)
        {
            // Order matters: state is read from the local instance before it is destroyed or
            // deactivated.
            CopyPhysics(localInstance, networkedInstance);
            DestroyLocalObject(localInstance);
        }
        
        private void CopyPhysics(GameObject localInstance, NetworkObject networkedInstance)
        {
            networkedInstance.transform.position = localInstance.transform.position;
            networkedInstance.transform.rotation = localInstance.transform.rotation;

            Rigidbody rigidbody = localInstance.GetComponent<Rigidbody>();
            Rigidbody networkedRigidbody = networkedInstance.GetComponent<Rigidbody>();
            // Whenever the local instance has a Rigidbody, the networked instance must have one
            // too, because networkedRigidbody is written without a check.
            if (rigidbody != null)
            {
                networkedRigidbody.position = rigidbody.position;
                networkedRigidbody.rotation = rigidbody.rotation;
                networkedRigidbody.isKinematic = rigidbody.isKinematic;
                networkedRigidbody.useGravity = rigidbody.useGravity;
             
                // Velocities are copied only when the copied body is non-kinematic.
                if (!networkedRigidbody.isKinematic)
                {
                    networkedRigidbody.angularVelocity = rigidbody.angularVelocity;
                    networkedRigidbody.linearVelocity = rigidbody.linearVelocity;
                }
            }
            
            // Without a TrajectoryObject on the local instance, the rigidbody copy above is the
            // whole transfer.
            if (!localInstance.TryGetComponent<TrajectoryObject>(out var trajectoryObject))
            {
                return;
            }

            TrajectoryObject networkedTrajectoryObject = networkedInstance.GetComponent<TrajectoryObject>();
            // A disabled local trajectory is mirrored as disabled on the networked copy, and
            // nothing more is copied.
            if (!trajectoryObject.enabled)
            {
                networkedTrajectoryObject.enabled = false;
                return;
            }
            
            // Hands the trajectory motion over to physics: the trajectory is disabled and the body
            // becomes dynamic with gravity, taking the trajectory's velocity and torque. This
            // branch also reads the local Rigidbody, so the local instance needs one.
            if (networkedRigidbody != null)
            {
                networkedTrajectoryObject.enabled = false;
                networkedRigidbody.position = rigidbody.position;
                networkedRigidbody.rotation = rigidbody.rotation;
                networkedRigidbody.isKinematic = false;
                networkedRigidbody.useGravity = true;
                networkedRigidbody.linearVelocity = trajectoryObject.Velocity;
                networkedRigidbody.AddTorque(trajectoryObject.Torque);
            }
            else
            {
                // Reinitialize the trajectory object.
                networkedTrajectoryObject.Initialize(trajectoryObject.Velocity, trajectoryObject.Torque, networkedInstance.gameObject);
            }
        }
        
        private void DestroyLocalObject(GameObject localInstance)
        {
            // Instances created by the pool are returned through a pool; any other instance is
            // only deactivated.
            if (ObjectPoolBase.InstantiatedWithPool(localInstance))
            {
                // The object may have been instantiated as given position in which case it should be destroyed from the network.
                if (IsNetworkActive())
                {
                    NetworkObjectPool.Destroy(localInstance);
                    return;
                }

                // If the object is destroyed via the object pool it may not be deactivated since there are queues which may need to 
                // hold on to the object for a few more frames.
                ObjectPoolBase.Destroy(localInstance);
            }
            else
            {
                localInstance.SetActive(false);
            }
        }

        protected override void DestroyInternal(GameObject obj)
        {
            // Without an active runner this logs an error and destroys nothing.
            if (_runner == null && !NetworkUtils.TryGetActiveRunner(out _runner))
            {
                Debug.LogError("Can't find active runner!");
                return;
            }

            // Simulated network objects are despawned through the runner; everything else goes
            // back to the local object pool.
            if (obj.TryGetComponent(out NetworkObject networkObject) && networkObject.IsInSimulation)
            {
                _runner.Despawn(networkObject);
                return;
            }

            ObjectPoolBase.Destroy(obj);
        }
    }
}
