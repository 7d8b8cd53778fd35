/*
 * Registry of identifiable assets that gives each one a compact ushort network id and supports
 * lookups by that id or by string id. Ids are positions among the non-null list entries, starting
 * at 1, so 0 stays invalid. Lookup tables are built lazily and rebuilt on enable. Reordering the
 * list therefore changes ids, and ids only agree where the list order is the same.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts.Systems
{
    [CreateAssetMenu(menuName = "Bralezo/Resources/Resource Bank")]
    public class ResourceBank : ScriptableObject
    {
        /// <summary>
        /// Zero is never assigned to an item. It is returned for null assets and for assets that
        /// aren't in the list.
        /// </summary>
        public static readonly ushort InvalidResourceId = 0;


        [SerializeField] private List<IdentifiableScriptableObject> _items;

        [Space]
        private Dictionary<string, IdentifiableScriptableObject> _uniqueIdToResourceLookup;
        [Space]
        private Dictionary<ushort, IdentifiableScriptableObject> _networkIdToResourceLookup;
        [Space] private Dictionary<IdentifiableScriptableObject, ushort> _resourceToNetworkIdLookup;


        /// <summary>
        /// Clearing first forces both builders to recreate their tables from the current list.
        /// </summary>
        private void OnEnable()
        {
            ClearLookupTables();
            BuildNetworkIdLookupTables();
            BuildUniqueIdLookupTables();
        }

        private void OnDisable()
        {
            ClearLookupTables();
        }

        private void ClearLookupTables()
        {
            _uniqueIdToResourceLookup = null;
            _networkIdToResourceLookup = null;
            _resourceToNetworkIdLookup = null;
        }

        public ushort GetNetworkResourceId(IdentifiableScriptableObject so)
        {
            if (so == null)
            {
                return InvalidResourceId;
            }

            BuildNetworkIdLookupTables();
            return _resourceToNetworkIdLookup.GetValueOrDefault(so, InvalidResourceId);
        }

        /// <summary>
        /// Id 0 returns null at once. An unknown id, or an item of a different type, also yields
        /// null through the as cast.
        /// </summary>
        public T GetResource<T>(ushort networkResourceId) where T : IdentifiableScriptableObject
        {
            if (networkResourceId == InvalidResourceId)
            {
                return null;
            }

            BuildNetworkIdLookupTables();
            return _networkIdToResourceLookup.GetValueOrDefault(networkResourceId) as T;
        }

        public T GetResource<T>(string uniqueResourceId) where T : IdentifiableScriptableObject
        {
            BuildUniqueIdLookupTables();
            return _uniqueIdToResourceLookup.GetValueOrDefault(uniqueResourceId) as T;
        }

        /// <summary>
        /// Copies matches into a new list in list order; null entries fail the type test and are
        /// left out.
        /// </summary>
        public List<T> GetAllResources<T>() where T : IdentifiableScriptableObject
        {
            return _items.FindAll(x => x is T).ConvertAll(x => x as T);
        }

        /// <summary>
        /// Unlike GetAllResources, this yields lazily, so it reads the list as it is during
        /// enumeration.
        /// </summary>
        public IEnumerable<T> GetResourcesByType<T>() where T : IdentifiableScriptableObject
        {
            foreach (IdentifiableScriptableObject resource in _items)
            {
                if (resource is T t)
                {
                    yield return t;
                }
            }
        }

        /// <summary>
        /// Rebuilds only when a table is missing. With the list [A, null, B], A gets 1 and B gets
        /// 2. An asset listed twice resolves from both ids but keeps only its last id in the
        /// reverse table.
        /// </summary>
        private void BuildNetworkIdLookupTables()
        {
            if (_networkIdToResourceLookup == null || _resourceToNetworkIdLookup == null)
            {
                _networkIdToResourceLookup = new Dictionary<ushort, IdentifiableScriptableObject>();
                _resourceToNetworkIdLookup = new Dictionary<IdentifiableScriptableObject, ushort>();
                ushort currentId = InvalidResourceId;

                foreach (IdentifiableScriptableObject so in _items)
                {
                    if (so == null)
                    {
                        continue;
                    }

                    currentId++;
                    _networkIdToResourceLookup[currentId] = so;
                    _resourceToNetworkIdLookup[so] = currentId;
                }
            }
        }


        private void BuildUniqueIdLookupTables()
        {
            if (_uniqueIdToResourceLookup == null)
            {
                _uniqueIdToResourceLookup = new Dictionary<string, IdentifiableScriptableObject>();
                foreach (IdentifiableScriptableObject so in _items)
                {
                    if (so == null)
                    {
                        continue;
                    }

                    // If two items share a UniqueId, the later item in the list replaces the
                    // earlier one.
                    _uniqueIdToResourceLookup[so.UniqueId] = so;
                }
            }
        }
    }
}
