/*
 * Holds the rules for building randomized character models. It lists which fixed objects always
 * appear, which optional attributes may appear with what probability, which categories those
 * attributes exclude, and which materials each slot can draw from. GenerateRandomModel creates a
 * new CharacterModelDefinition and fills it using one seeded System.Random, fixed objects first
 * and attributes second. The same seed with unchanged lists therefore produces the same model.
 * Fixed objects get a random material per slot through their selection ids, while attributes only
 * pick a model name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GodspearP.BasicUtilities;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.Model {
    [CreateAssetMenu(menuName="Bralezo/Characters/Character Model Generator")]
    public class CharacterModelGeneratorProfile : ScriptableObject {
        [Space]
        [Tooltip("Initial head blend shape settings for the generated model.")]
        public EnumDictionary<HeadBlendShape, float> HeadBlendShapes = new EnumDictionary<HeadBlendShape, float>();
        public Vector2 TopEyeLidRotation = new Vector2(-39f, -39f);
        public Vector2 BottomEyeLidRotation = new Vector2(40f, 40f);
        [Space] 
        public GameObject ModelPrefab;
        [Tooltip("Always present components - these are not replaced in the rig.")]
        public string FixedObjectsPrefix;
        [Tooltip("Attributes are added or removed dynamically.")]
        public string AttributePrefix;
        [Space]
        public List<CharacterModelObject> FixedObjects = new List<CharacterModelObject>();
        [Space]
        public List<CharacterModelAttribute> Attributes = new List<CharacterModelAttribute>();
        [Space]
        [Tooltip("Materials that can be used for a given id. Possibly restricted by a material set.")]
        public List<CharacterModelMaterialSelection> MaterialSelection = new List<CharacterModelMaterialSelection>();
        [Space]
        [Tooltip("Sets restrict the possible combinations of materials that can occur.")]
        public List<CharacterModelMaterialSelection> MaterialSets = new List<CharacterModelMaterialSelection>();
        
        [Serializable]
        public class CharacterModelMaterialSelection {
            public string Id;
            public List<Material> PossibleMaterials = new List<Material>();
            
            public void AddMaterial(Material material) => PossibleMaterials.AddUnique(material);
            /// <summary>
            /// An empty PossibleMaterials list makes Next(0) return 0, and indexing that empty list
            /// then throws.
            /// </summary>
            public Material SelectRandom(System.Random random) => PossibleMaterials[random.Next(PossibleMaterials.Count)];
        }

        [Serializable]
        public class CharacterModelObject {
            public string Category;
            [Tooltip("For each material slot, id of the possible selection.")]
            public List<string> MaterialSelectionIds = new List<string>();

            [FormerlySerializedAs("Attributes")] public List<string> ModelNames = new List<string>();

            public void AddModelName(string attribute) {
                if (ModelNames.Contains(attribute)) {
                    return;
                }
                    
                ModelNames.Add(attribute);
            }
            
            /// <summary>
            /// Slots beyond the list return null; for example, slot 3 on a two-entry list gives
            /// null rather than throwing.
            /// </summary>
            public string GetMaterialSelectionId(int slot) {
                if (MaterialSelectionIds.Count <= slot) {
                    return null;
                }
                
                return MaterialSelectionIds[slot];
            }
            
            public void SetMaterialSelectionId(int slot, string id) {
                // Pads with empty ids until the slot index exists. Slot 4 on a two-entry list adds
                // three empty entries, then index 4 is overwritten with the id.
                while (MaterialSelectionIds.Count <= slot) {
                    MaterialSelectionIds.Add("");
                }
                
                if (MaterialSelectionIds.Count == slot) {
                    MaterialSelectionIds.Add(id);
                } else {
                    MaterialSelectionIds[slot] = id;
                }
            }
        }
        
        [Serializable]
        public class CharacterModelAttribute : CharacterModelObject {
            [Tooltip("Probability of an attribute of this category being present.")]
            public float Probability = 0.5f;
            [Tooltip("If attribute of this category is active, other should be excluded.")]
            public List<string> ExcludeCategories = new List<string>();
            
            /// <summary>
            /// Picks one model name uniformly and leaves Materials null, so attributes carry no
            /// material choice. An empty ModelNames list throws on the index.
            /// </summary>
            public CharacterModelDefinition.ObjectMaterials SelectRandom(System.Random random) {
                var modelIndex = random.Next(ModelNames.Count);
                return new CharacterModelDefinition.ObjectMaterials {
                    ObjectId = ModelNames[modelIndex]
                };
            }
        }
        
        public Material FindMaterial(string materialName) {
            return null;
        }
        
        /// <summary>
        /// Range with int bounds never returns int.MaxValue. A draw of zero is replaced by another
        /// draw in the seeded overload.
        /// </summary>
        public CharacterModelDefinition GenerateRandomModel() => GenerateRandomModel(UnityEngine.Random.Range(int.MinValue, int.MaxValue));

        /// <summary>
        /// Zero means no seed was given and is swapped for a random one. The seed actually used is
        /// not written to the returned model's GeneratorSeed.
        /// </summary>
        public CharacterModelDefinition GenerateRandomModel(int generatorSeed) {
            // The instance exists only in memory and points back to this profile through
            // ModelGenerator.
            var model = ScriptableObject.CreateInstance<CharacterModelDefinition>();
            model.ModelGenerator = this; 
            if (generatorSeed == 0) {
                generatorSeed =  UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            }
            
            GenerateRandomModel(new System.Random(generatorSeed), model);
            
            return model;
        }

        /// <summary>
        /// Draw order defines the result for a seed. Fixed objects consume one value for each slot
        /// that has a matching selection. Each attribute then consumes a probability roll and, when
        /// present, a model index. Reordering any list changes every later draw.
        /// </summary>
        private void GenerateRandomModel(System.Random random, CharacterModelDefinition model) {
            model.FixedObjects.Clear();

            foreach (var fixedObject in this.FixedObjects) {
                var spec = new CharacterModelDefinition.ObjectMaterials {
                    ObjectId = fixedObject.Category
                };
                AssignRandomMaterials(random, fixedObject, spec);
                model.FixedObjects.Add(spec);
            }
            
            model.Attributes.Clear(); 

            // Exclusion only reaches attributes later in the list, because an earlier attribute
            // has already been rolled. Excluded attributes are skipped without a roll and consume
            // no random values.
            var excludedAttributes = new HashSet<CharacterModelAttribute>();
            foreach (var attribute in Attributes) {
                // Skip attributes which have been excluded.
                if (excludedAttributes.Contains(attribute)) {
                    continue;
                }
                
                if (random.NextFloat(0, 1) < attribute.Probability) {
                    foreach (var excludedCategory in attribute.ExcludeCategories) {
                        // Only the first attribute whose Category matches is excluded; further
                        // attributes with the same category can still be rolled.
                        var excludedAttribute = Attributes.FirstOrDefault(a => a.Category == excludedCategory);
                        if (excludedAttribute != null) {
                            excludedAttributes.Add(excludedAttribute);
                        }
                    }
                    
                    var attributeSpec = attribute.SelectRandom(random);
                    
                    model.Attributes.Add(attributeSpec);
                }
            }
        }

        private void AssignRandomMaterials(System.Random random, CharacterModelObject modelObject, CharacterModelDefinition.ObjectMaterials spec) {   
            // The array length equals the object's slot count. A slot whose id matches no
            // selection, such as an empty padding id, stays null and draws no random number.
            spec.Materials = new Material[modelObject.MaterialSelectionIds.Count];
            for (var slot = 0; slot < modelObject.MaterialSelectionIds.Count; slot++) {
                var msId = modelObject.MaterialSelectionIds[slot];
                var ms = GetMaterialSelection(msId);
                if (ms != null) {
                    spec.Materials[slot] = ms.SelectRandom(random);
                }
            }
        }

        private CharacterModelMaterialSelection GetMaterialSelection(string materialSelectionId, bool addIfMissing = false) {
            // Linear search by exact id. With addIfMissing, a new empty selection is appended to
            // this profile and returned.
            var ms = MaterialSelection.FirstOrDefault(ms => ms.Id == materialSelectionId);
            if (addIfMissing && ms == null) {
                ms = new CharacterModelMaterialSelection {
                    Id = materialSelectionId
                };
                MaterialSelection.Add(ms);
            }
            return ms;
        }

        private CharacterModelMaterialSelection FindMaterialSelection(Material material) {
            // Returns the first selection whose list contains the material, or null if none does.
            return MaterialSelection.FirstOrDefault(ms => ms.PossibleMaterials.Contains(material));
        }
    }
}
