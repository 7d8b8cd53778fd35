/*
 * Moves an item's visual hierarchy between its world parent and a holder's socket in response to
 * Item.PickedUp and Item.Dropped. On pickup the visual jumps to the socket with the ItemData
 * offset. The delayed visual stays at the last dropped pose and rejoins after _setInSocketDelay,
 * alongside the pickup animation. On drop the visual returns to its original parent and its local
 * pose is tweened back to zero. LateUpdate keeps recording the free pose and holds the delayed
 * visual still while the item is held but PickedUp hasn't been handled yet. AttachToSocket pins
 * the visual to a fixed socket, after which pickup and drop events are ignored.
 */
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    [RequireComponent(typeof(Item))]
    public class ItemVisualPivotSetter : MonoBehaviour
    {
        public Transform VisualTransform => _visualTransform;

        [SerializeField] private Transform _visualTransform;
        [SerializeField] private Transform _delayedVisualTransform;
        /// <summary>
        /// Seconds before the delayed visual is re-parented under the visual transform after a
        /// pickup.
        /// </summary>
        [SerializeField] private float _setInSocketDelay = 0f;        
        [SerializeField] private AnimationSequence _pickupAnimation;
        [SerializeField] private LeanTweenData _dropTweenData;

        private Item _item;
        private Transform _itemVisualParent;
        /// <summary>
        /// Once set by AttachToSocket, it stops LateUpdate and both event handlers.
        /// </summary>
        private Transform _fixedSocket;
        private Vector3 _lastDroppedVisualPosition;
        private Quaternion _lastDroppedVisualRotation;
        private int _setInSocketDelayTweenId;
        private int _dropTweenId;
        private bool _isPickedUpVisually;
        /// <summary>
        /// Set while the item is already held on the network but PickedUp hasn't arrived. When the
        /// item comes back free, the detached delayed visual is put back under the visual.
        /// </summary>
        private bool _isWaitingForPickupRender;

        private void Awake()
        {
            _item = GetComponent<Item>();
            _item.PickedUp += Item_PickedUp;
            _item.Dropped += Item_Dropped;
            
            _itemVisualParent = _visualTransform.parent;
            _pickupAnimation.InitialSetup(gameObject, this);
            CaptureDroppedVisualPose();
        }

        /// <summary>
        /// The visual objects may be parented to a socket or to nothing, so they are destroyed
        /// explicitly. The delayed one is destroyed separately only when it isn't under the visual,
        /// which avoids destroying it twice.
        /// </summary>
        private void OnDestroy()
        {
            _item.PickedUp -= Item_PickedUp;
            _item.Dropped -= Item_Dropped;
            _pickupAnimation.Cancel();
            LeanTween.cancel(_dropTweenId);
            LeanTween.cancel(_setInSocketDelayTweenId);
            if (_delayedVisualTransform != null && (_visualTransform == null || !_delayedVisualTransform.IsChildOf(_visualTransform)))
            {
                Destroy(_delayedVisualTransform.gameObject);
            }
            if (_visualTransform != null)
            {
                Destroy(_visualTransform.gameObject);
            }
        }

        private void LateUpdate()
        {
            if (!_item.IsSpawned || _fixedSocket != null || _isPickedUpVisually)
            {
                return;
            }

            // Held without a handled pickup: the delayed visual is held at the last free pose
            // until the pickup or drop callback arrives.
            if (_item.IsHeld)
            {
                _delayedVisualTransform.SetParent(null);
                _delayedVisualTransform.SetPositionAndRotation(_lastDroppedVisualPosition, _lastDroppedVisualRotation);
                _isWaitingForPickupRender = true;
                return;
            }

            if (_isWaitingForPickupRender)
            {
                ResetDelayedVisualTransform();
                _isWaitingForPickupRender = false;
            }

            CaptureDroppedVisualPose();
        }

        private void CaptureDroppedVisualPose()
        {
            _lastDroppedVisualPosition = _delayedVisualTransform.position;
            _lastDroppedVisualRotation = _delayedVisualTransform.rotation;
        }
		
        /// <summary>
        /// The delayed visual is detached and placed at the last free pose before the visual moves
        /// to the socket, so it stays where the item lay until the delayed call puts it back under
        /// the visual.
        /// </summary>
        private void Item_PickedUp(ActorInventory inventory)
        {
            ItemData itemData = _item.Data;

            if (_fixedSocket != null) return;

            _isPickedUpVisually = true;
            _isWaitingForPickupRender = false;
            CancelAllAnimations();
            _delayedVisualTransform.SetParent(null);
            _delayedVisualTransform.SetPositionAndRotation(_lastDroppedVisualPosition, _lastDroppedVisualRotation);
            ResetVisualTransform();
            _visualTransform.SetParent(inventory.SocketManager.GetSocketTransform(itemData));
            _visualTransform.localPosition = itemData.SocketOffset;
            _visualTransform.localRotation = Quaternion.Euler(itemData.SocketRotation);

            _setInSocketDelayTweenId = LeanTween.delayedCall(gameObject, _setInSocketDelay, () =>
            {
                ResetDelayedVisualTransform();
            }).id;
            
            _pickupAnimation.Animate();
        }

        private void ResetDelayedVisualTransform()
        {
            _delayedVisualTransform.SetParent(_visualTransform);
            _delayedVisualTransform.localPosition = Vector3.zero;
            _delayedVisualTransform.localRotation = Quaternion.identity;
        }

        private void ResetVisualTransform()
        {
            _visualTransform.localPosition = Vector3.zero;
            _visualTransform.localRotation = Quaternion.identity;
        }
        
        private void CancelAllAnimations()
        {
            _pickupAnimation.Reset();
            LeanTween.cancel(_dropTweenId);
            LeanTween.cancel(_setInSocketDelayTweenId);
        }
        
        /// <summary>
        /// SetParent keeps the world pose, so the local pose read next is the socket pose as an
        /// offset from the item root. The tween blends it to zero. Example: a visual 1 unit above
        /// the root sits 0.5 above it at tween value 0.5.
        /// </summary>
        private void Item_Dropped()
        {
            if (_fixedSocket != null) return;

            _isPickedUpVisually = false;
            _isWaitingForPickupRender = false;
            CancelAllAnimations();
            _visualTransform.SetParent(_itemVisualParent, true);
            Vector3 oldPosition = _visualTransform.localPosition;
            Quaternion oldRotation = _visualTransform.localRotation;
            
            _visualTransform.localScale = Vector3.one;
            ResetDelayedVisualTransform();
            _pickupAnimation.Animate(reverse: true);

            _dropTweenId = LeanTween.value(_visualTransform.gameObject, 0, 1, _dropTweenData.Duration)
                .setData(_dropTweenData)
                .setOnUpdate((value) =>
                {
                    _visualTransform.localPosition = Vector3.Lerp(oldPosition, Vector3.zero, value);
                    _visualTransform.localRotation = Quaternion.Lerp(oldRotation, Quaternion.identity, value);
                }).id;

            // The delayed visual is under the visual again here, so the recorded pose follows the
            // start of the drop tween.
            CaptureDroppedVisualPose();
        }

        /// <summary>
        /// Cancels running animations and puts both transforms at zero local pose under the given
        /// socket.
        /// </summary>
        public void AttachToSocket(Transform socket)
        {
            _fixedSocket = socket;
            CancelAllAnimations();
            ResetDelayedVisualTransform();
            ResetVisualTransform();
            _visualTransform.SetParent(socket);
            _visualTransform.localPosition = Vector3.zero;
            _visualTransform.localRotation = Quaternion.identity;
        }
    }
}
