/*
 * Stores one character's model specification as an asset: its generator profile, random or seed
 * flags, and per-object material lists. It also spawns the networked controller prefab for that
 * model. Spawn fills in the spawned object's CharacterModelLoader inside Fusion's before-spawn
 * callback, so the model id and a fresh seed are set before the object finishes spawning.
 */
using System;
using System.Collections.Generic;
using Fusion;
using GodspearP.BasicUtilities;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Bralezo.Scripts.Gameplay.Characters.Model {
    [CreateAssetMenu(menuName = "Bralezo/Characters/Character Model")]
    public class CharacterModelDefinition : IdentifiableScriptableObject {
        [Serializable]
        public class ObjectMaterials {
            public string ObjectId;
            public Material[] Materials;
        }

        [SerializeField] private NetworkPrefabRef _controllerPrefab;
        [FormerlySerializedAs("_modelGenerator")] public CharacterModelGeneratorProfile ModelGenerator;
        [Space]
        [Tooltip("Should this model be randomly generated?")]
        public bool IsRandomGenerated;
        [Space]
        [Tooltip("Should this model be regenerated from seed?")] public bool GenerateFromSeed;
        [Tooltip("Seed that was used if for generating this model.")] public int GeneratorSeed;
        [Space] 
        public List<ObjectMaterials> FixedObjects = new List<ObjectMaterials>();
        [Space] 
        public List<ObjectMaterials> Attributes = new List<ObjectMaterials>();

        /// <summary>
        /// True only when neither random generation nor regeneration from seed is requested,
        /// meaning objects and materials come from the hand-filled lists.
        /// </summary>
        private bool IsManualModel => !IsRandomGenerated && !GenerateFromSeed;

        public NetworkObject Spawn(NetworkRunner runner, Vector3 position, Quaternion rotation, string characterName = null, Action<ActorController> onBeforeSpawned = null) {
            // Fusion runs this callback on the new object before it completes spawning, so the
            // name and loader values are in place from the first spawned state.
            return runner.Spawn(_controllerPrefab, position, rotation, onBeforeSpawned: (r, no) => {
                if (!string.IsNullOrEmpty(characterName)) {
                    no.gameObject.name = characterName;
                }
                    
                var loader = no.GetComponent<CharacterModelLoader>();
                loader.CharacterModelId = this.ToNetworkResourceId();
                // Range with int bounds excludes the upper bound, so the seed falls in 1 to
                // int.MaxValue minus one and is never zero.
                loader.GeneratorSeed = (uint) UnityEngine.Random.Range(1, int.MaxValue);
                // The caller's callback receives the first ActorController found on the spawned
                // object or any of its children.
                onBeforeSpawned?.Invoke(no.GetComponentInChildren<ActorController>());
            });
        }
    }
}
