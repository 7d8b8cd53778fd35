/*
 * Puts the held item down on a location the holder is looking at, and shows a ghost preview there
 * first. Awake builds the preview by instantiating a copy under the preview parent, disabling its
 * colliders, replacing all its materials with the preview material and hiding it. The item's
 * pick-up and drop events track which actor holds it. UpdateUseStatus checks the holder's look
 * target on each status update, and Render places and shows the preview only for the holder with
 * input authority. StartUse, on the state authority, drops the item from the inventory and hands
 * it to the location.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations
{
    [RequireComponent(typeof(Item))]
    public class PutDownItemAction : NetworkBehaviour, IItemUseAction
    {
        [SerializeField, Tooltip("Will be positioned in the put down location.")]
        private GameObject _previewItemParent;
        [SerializeField]
        private GameObject _itemParent; //Duplicated parent that will be put down in the put down location.
        [SerializeField]
        private Material _previewMaterial;
        [Space]
        [SerializeField]
        private ItemActionContextInfoSettings _actionInfoSettings;
        
        public Fusion.NetworkBehaviourId NetworkBehaviourId => Id;
		public bool IsStoppable => true;
		public bool IsPossible { get; private set; }
		public bool IsBusy => false;

        private Item _item;
        private ActorController _holder; //the actor holding the item, used to check for put down locations and input authority.
        private IPutDownLocation _putDownLocation;

        private void Awake()
        {
            SetupPreviewItem();
        }

        private void SetupPreviewItem()
        {
            //Preview Item Instance Setup
            Instantiate(_itemParent, _previewItemParent.transform);
            //disable colliders
            Collider[] itemColliders = _previewItemParent.GetComponentsInChildren<Collider>();
            foreach (Collider itemCollider in itemColliders)
            {
                itemCollider.enabled = false;
            }
            ApplyMaterialToRenderers(_previewItemParent, _previewMaterial);
            
            _previewItemParent.SetActive(false);
            
            // Awake runs before OnEnable, so _item is set by the time the event subscriptions need
            // it.
            _item = GetComponent<Item>();
        }
        
        private static void ApplyMaterialToRenderers(GameObject target, Material material)
        {
            Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
            foreach (Renderer render in renderers)
            {
                // Reading materials returns an array of instanced materials, so the array is
                // edited and then assigned back for the change to take effect.
                Material[] materials = render.materials;
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = material;
                }
                render.materials = materials;
            }
        }
        
        public override void Spawned()
        {
            // The holder is synced for an item that is already held when it spawns.
            OnItemPickedUp(_item.CurrentItemHolder);
        }

        private void OnEnable()
        {
            _item.PickedUp += OnItemPickedUp;
            _item.Dropped += OnItemDropped;

            // Events are unsubscribed while disabled, so the holder is refreshed on re-enable
            // after spawn.
            if (_item.IsSpawned)
                OnItemPickedUp(_item.CurrentItemHolder);
        }

        private void OnDisable()
        {
            _item.PickedUp -= OnItemPickedUp;
            _item.Dropped -= OnItemDropped;
            
            _previewItemParent.SetActive(false);
        }

        private void OnItemPickedUp(ActorInventory owner)
        {
            // The actor is searched for upward from the inventory; a null owner clears the holder.
            _holder = owner != null ? owner.GetComponentInParent<ActorController>() : null;
        }

        private void OnItemDropped()
        {
            _holder = null;
            _previewItemParent.SetActive(false);
        }
        
        public void StartUse(ActorController actor)
        {
            // Only the state authority with a known holder performs the put down.
            if (_holder == null || !HasStateAuthority)
                return;
            
            IPutDownLocation putDownLocation = _holder.LookAt.DetectedObject as IPutDownLocation;
            // The location is checked again here instead of reusing the one found in the last
            // status update.
            if (putDownLocation != null && putDownLocation.CanPutDown(_item, this))
            {
                // The item is first dropped from the holder's inventory and then placed at the
                // location.
                _item.CurrentItemHolder.RequestDropItem(false, true, true);
                putDownLocation.PutDown(_item);
            }
        }

        public void UpdateUseStatus(ActorController actor)
        {
            IPutDownLocation detected = _holder != null ? _holder.LookAt.DetectedObject as IPutDownLocation : null;
            _putDownLocation = detected != null && detected.CanPutDown(_item, this) ? detected : null;
            // The action is possible only for actors with input or state authority that also have
            // a valid location.
            IsPossible = (actor.HasInputAuthority || actor.HasStateAuthority) && _putDownLocation != null;
        }

        public override void Render()
        {
            // The preview is shown only on the holder's input-authority side.
            if (_holder == null || !_holder.HasInputAuthority)
                return;

            if (IsPossible)
            {
                _putDownLocation.Preview(_item, _previewItemParent.transform);
                _previewItemParent.gameObject.SetActive(true);
            }
            else
            {
                _previewItemParent.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// This overrides the default order of 0; because the ability picks the last possible
        /// action, putting down wins over order-0 actions when both are possible.
        /// </summary>
        int IItemUseAction.UseOrder => 1;

        public void UpdateActionContextInfo(PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
        {
            _actionInfoSettings.Apply(primary, secondary);
        }
    }
}
