/*
 * Binds the items lying in an ItemDropArea to anchor slots. Whenever the area's items change, and
 * once on enable, UpdateItems releases anchors whose item has left, optionally attaches newly
 * arrived items, and rebuilds AnchoredItems from the anchors. CanPutDown, Preview and PutDown
 * share the same first-fit search over the anchors. TryGetItem and TryGetItemByData read only
 * AnchoredItems, so an item in the area without an anchor is not found.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class ItemPutDownLocation : NetworkBehaviour, IPutDownLocation
    {
        /// <summary>
        /// Read in Awake and OnEnable, so it must be assigned before the component wakes.
        /// </summary>
        public ItemDropArea DropArea;
        [SerializeField] private bool _detectableForPutDownAction = true;
        [SerializeField] private string _displayName;
        [SerializeField] private string _message;
        [SerializeField] [Tooltip("Make items kinematic when being put down.")] private bool _kinematicOnPutDown = true;
        [SerializeField] [Tooltip("Automatically put down the first dropped item.")] private bool _putDownFirstDroppedItem = true;
        [SerializeField] [Tooltip("If left empty, the location itself will be the anchor.")] private ItemPutDownAnchor[] _anchors;
        [SerializeField] private DetectableHighlightMode _highlightOnDetection = DetectableHighlightMode.Neutral;
        [SerializeField] public ItemFilter ItemFilter = new();

        /// <summary>
        /// Reports the Fusion validity of this behaviour under the name the interface uses.
        /// </summary>
        public bool IsSpawned => IsValid;
        public NetworkBehaviourId NetworkBehaviourId => Id;
        public List<Item> AnchoredItems { get; } = new();

        private readonly List<ItemPutDownAnchor> _putDownAnchors = new();


        private bool HasAnchors => _anchors.Length != 0;

        private void Awake()
        {
            // With no anchors configured, one new root GameObject anchor is created at the drop
            // pose. It shares this location's ItemFilter instance, so edits to one filter affect
            // both.
            if (_anchors == null || _anchors.Length == 0)
            {
                var anchor = new GameObject("ItemPutDownAnchor").AddComponent<ItemPutDownAnchor>();
                anchor.transform.position = DropArea.DropPosition;
                anchor.transform.rotation = DropArea.DropRotation;
                anchor.ItemFilter = ItemFilter;
                _putDownAnchors.Add(anchor);
            }
            else
            {
                // Array order sets the first-fit priority of FindAvailableAnchorForItem.
                _putDownAnchors.AddRange(_anchors);
            }
        }

        private void OnEnable()
        {
            DropArea.OnItemsChanged += UpdateItems;
            // Runs once on enable to pick up items already in the area; UpdateItems ignores its
            // bool argument.
            UpdateItems(true);
        }

        private void OnDisable()
        {
            DropArea.OnItemsChanged -= UpdateItems;
        }

        public bool CanBeDetectedBy(ActorController actor)
        {
            return _detectableForPutDownAction;
        }

        private void UpdateItems(bool a)
        {
            // The list is rebuilt from the anchors on every call.
            AnchoredItems.Clear();

            foreach (var anchor in _putDownAnchors)
            {
                // Releasing anchors first lets a freed anchor take a new item in the same pass.
                if (anchor.HasItemAttached && !DropArea.ItemsInArea.Contains(anchor.AttachedItem))
                {
                    anchor.ClearItem();
                }
            }

            // When auto put-down is off, existing attachments stay and no new items are attached.
            if (_putDownFirstDroppedItem)
            {
                foreach (var item in DropArea.ItemsInArea)
                {
                    // An item that is already attached is skipped, so it never takes a second
                    // anchor.
                    if (_putDownAnchors.Any(anchor => anchor.AttachedItem == item))
                    {
                        continue;
                    }

                    // With two accepting anchors and three items, the first two items in
                    // ItemsInArea order get anchors. The third stays unanchored and is left out of
                    // AnchoredItems.
                    var availableAnchor = FindAvailableAnchorForItem(item);

                    if (availableAnchor != null)
                    {
                        AttachToAnchor(item, availableAnchor);
                    }
                }
            }
            

            foreach (var anchor in _putDownAnchors)
            {
                if (anchor.HasItemAttached)
                {
                    AnchoredItems.Add(anchor.AttachedItem);
                }
            }
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            contextInfo.DisplayName = _displayName;
            contextInfo.IsVisible = true;
            contextInfo.HighlightMode = _highlightOnDetection;

            // A context message is added only when one is configured.
            if (!string.IsNullOrEmpty(_message))
                contextInfo.ContextMessages.Add(_message);
        }

        /// <summary>
        /// The action argument plays no part; the answer is yes whenever a free anchor accepts the
        /// item.
        /// </summary>
        public bool CanPutDown(Item item, PutDownItemAction putDownItemAction)
        {
            return FindAvailableAnchorForItem(item) != null;
        }

        /// <summary>
        /// Returns the first anchor, in list order, that is empty and whose filter accepts the
        /// item, or null.
        /// </summary>
        private ItemPutDownAnchor FindAvailableAnchorForItem(Item item)
        {
            foreach (var anchor in _putDownAnchors)
            {
                if (anchor.HasItemAttached)
                {
                    continue;
                }

                if (!anchor.Accepts(item))
                {
                    continue;
                }

                return anchor;
            }

            return null;
        }

        public void Preview(Item item, Transform previewModel)
        {
            var availableAnchor = FindAvailableAnchorForItem(item);
            if (availableAnchor != null)
            {
                availableAnchor.ShowPreview(previewModel);
            }
        }

        /// <summary>
        /// When no anchor fits, PutDown does nothing.
        /// </summary>
        public void PutDown(Item item)
        {
            var availableAnchor = FindAvailableAnchorForItem(item);
            if (availableAnchor != null)
            {
                AttachToAnchor(item, availableAnchor);
            }
        }

        private void AttachToAnchor(Item item, ItemPutDownAnchor anchor)
        {
            anchor.Attach(item);
            // Applies the location's kinematic setting each time an item is attached, whether by
            // PutDown or by auto put-down.
            item.IsKinematicWhenDropped = _kinematicOnPutDown;
        }

        public bool TryGetItem<T>(out T item)
        {
            // Skips destroyed items and returns the first component of type T in anchor order;
            // item is null when none is found.
            item = AnchoredItems
                .Where(candidate => candidate.IsValidUnityObject())
                .Select(candidate => candidate.GetComponent<T>())
                .FirstOrDefault(candidate => candidate != null);

            return item != null;
        }
        
        public bool TryGetItemByData<T>(ItemData data, out T item)
        {
            // Same search as TryGetItem, but only items whose Data equals the given data qualify.
            item = AnchoredItems
                .Where(candidate => candidate.IsValidUnityObject() && candidate.Data == data)
                .Select(candidate => candidate.GetComponent<T>())
                .FirstOrDefault(candidate => candidate != null);

            return item != null;
        }
    }
}
