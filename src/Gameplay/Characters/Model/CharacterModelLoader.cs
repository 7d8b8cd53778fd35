/*
 * Builds a character's visible model on a networked actor by copying parts from a temporary
 * instance of a generator's model prefab onto the actor's own animated hierarchy. Spawned loads
 * the definition from CharacterModelId when set. ApplyCharacterModel then picks a seeded,
 * fixed-seed or given model, records which renderers take the party colour, instantiates the
 * prefab, and carries over the avatar, attributes, materials, blend shapes and eyelid angles
 * before destroying the instance. Attribute objects are moved under same-named transforms on the
 * actor, and their skinned meshes are rebound to the actor's bones, so they outlive the temporary
 * instance. OnCharacterModelReady fires at the end of Spawned whether or not a model was applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Systems;
using Sirenix.Utilities;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Model
{
    [DefaultExecutionOrder(-10000)]
    public class CharacterModelLoader : NetworkBehaviour
    {
        /// <summary>
        /// ApplyModelObject hides every object with this tag before placing new attributes, so
        /// applying a model again clears the previous attributes; the tag must exist in the
        /// project's tag settings for the assignment below to succeed.
        /// </summary>
        private const string ModelAttributeTag = "ModelAttribute";

        private static readonly int MainColor = Shader.PropertyToID("_Main_Color");

        [SerializeField]
        private Transform _originalModelRoot;

        /// <summary>
        /// Indexed by PartyId − 1 modulo the length, so it must not be empty when PartyId is above
        /// 0; with 3 colours, PartyId 5 picks index 4 % 3 = 1.
        /// </summary>
        [SerializeField]
        private Color[] _themeColors = Array.Empty<Color>();

        /// <summary>
        /// While this stays at ResourceBank.InvalidResourceId, Spawned uses whatever CharacterModel
        /// was assigned locally instead of loading one from the bank.
        /// </summary>
        [Networked]
        public ushort CharacterModelId { get; set; } = ResourceBank.InvalidResourceId;

        /// <summary>
        /// Cast to int and handed to the generator for random-generated definitions, so peers
        /// reading the same networked value pass the same seed.
        /// </summary>
        [Networked]
        public uint GeneratorSeed { get; set; }

        /// <summary>
        /// 0 means no party, and then no theme colour is chosen or applied.
        /// </summary>
        [Networked]
        public ushort PartyId { get; set; }

        /// <summary>
        /// Renderer names that receive the party colour, refilled from the Pants, Skirt and Dress
        /// categories on every apply.
        /// </summary>
        private readonly List<string> _coloredModelObjects = new List<string>();
        private Color _themeColor = Color.white;

        public CharacterModelDefinition CharacterModel { get; set; }

        public event Action OnCharacterModelReady;

        public void ApplyCharacterModel(CharacterModelDefinition definition)
        {
            if (PartyId > 0)
            {
                _themeColor = _themeColors[(PartyId - 1) % _themeColors.Length];
            }

            // Random-generated definitions use the networked seed, GenerateFromSeed ones use the
            // seed stored on the definition, and any other definition is used as given.
            if (definition.IsRandomGenerated)
            {
                CharacterModel = definition.ModelGenerator.GenerateRandomModel((int)GeneratorSeed);
            }
            else if (definition.GenerateFromSeed)
            {
                CharacterModel = definition.ModelGenerator.GenerateRandomModel(definition.GeneratorSeed);
            }
            else
            {
                CharacterModel = definition;
            }

            // Must run before ApplyModelObject, since AttachMaterials checks this list through
            // ApplyThemeColor.
            BuildColoredObjects(definition.ModelGenerator);

            GameObject newModel = Instantiate(CharacterModel.ModelGenerator.ModelPrefab);
            ApplyModelObject(newModel);

            // Destroy is only allowed in play mode, so DestroyImmediate handles edit-mode calls;
            // attributes already re-parented onto the actor are no longer part of this instance
            // and remain.
            if (Application.isPlaying)
            {
                Destroy(newModel);
            }
            else
            {
                DestroyImmediate(newModel);
            }
        }

        private void BuildColoredObjects(CharacterModelGeneratorProfile generator)
        {
            // Cleared first so repeated applies don't pile up duplicate names.
            _coloredModelObjects.Clear();
            AddModelNames(generator, "Pants", _coloredModelObjects);
            AddModelNames(generator, "Skirt", _coloredModelObjects);
            AddModelNames(generator, "Dress", _coloredModelObjects);
        }

        private void AddModelNames(CharacterModelGeneratorProfile generator, string category,
            List<string> modelObjects)
        {
            // Flattens the ModelNames of every generator attribute in the given category into the
            // list.
            generator.Attributes
                .Where(a => a.Category == category)
                .Select(a => a.ModelNames)
                .SelectMany(names => names)
                .ForEach(modelObjects.Add);
        }

        private void ApplyModelObject(GameObject model)
        {
            // The first Animator under this object is the target rig, and it takes the prefab's
            // avatar so it uses the bone mapping of the new model.
            Animator targetAnimator = transform.GetComponentInChildren<Animator>();
            Animator modelAnimator = model.GetComponentInChildren<Animator>();
            targetAnimator.avatar = modelAnimator.avatar;

            // Reset old model attributes
            foreach (Transform objectTransform in targetAnimator.GetComponentsInChildren<Transform>(true))
            {
                if (objectTransform.CompareTag(ModelAttributeTag))
                {
                    objectTransform.gameObject.SetActive(false);
                }
            }

            Transform newRoot = targetAnimator.transform;

            // Fixed objects already exist on the actor's rig, so for them only materials and theme
            // colour change.
            foreach (CharacterModelDefinition.ObjectMaterials fixedObject in CharacterModel.FixedObjects)
            {
                Apply(newRoot, fixedObject);
            }

            foreach (CharacterModelDefinition.ObjectMaterials attribute in CharacterModel.Attributes)
            {
                // The attribute is looked up by name in the temporary prefab instance, inactive
                // objects included.
                var attributeObject = FindAttribute(model, attribute.ObjectId);
                if (attributeObject != null && FindMatchingParent(attributeObject.transform, newRoot,
                        out var originalParent,
                        out var newParent))
                {
                    // The pose is taken relative to the matched prefab ancestor and reapplied
                    // under the actor's same-named transform, so offsets from skipped intermediate
                    // parents survive; for example, an object under Spine/Offset in the prefab
                    // lands under the actor's Spine with Offset's displacement kept.
                    Transform originalAncestor = originalParent ?? model.transform;
                    Vector3 localPosition = originalAncestor.InverseTransformPoint(attributeObject.transform.position);
                    Quaternion localRotation =
                        Quaternion.Inverse(originalAncestor.rotation) * attributeObject.transform.rotation;
                    // Tagging lets the next apply hide this object in the reset loop above.
                    attributeObject.tag = ModelAttributeTag;
                    attributeObject.SetActive(true);
                    // Parented with worldPositionStays false, then given the captured local pose
                    // explicitly.
                    attributeObject.transform.SetParent(newParent, false);
                    attributeObject.transform.localPosition = localPosition;
                    attributeObject.transform.localRotation = localRotation;

                    var renderer = attributeObject.GetComponent<SkinnedMeshRenderer>();
                    if (renderer != null)
                    {
                        // The actor's transform named like the renderer's current root bone,
                        // inactive included, becomes the new skeleton root for the by-name bone
                        // rebinding.
                        RemapSkeleton(renderer, FindNamedTransform(newRoot, renderer.rootBone.name, true));
                        AttachMaterials(renderer, attribute.Materials);
                    }
                }
            }

            var generatorProfile = CharacterModel.ModelGenerator;
            // Blend shapes go to every active head object named in the generator's Head category,
            // and inactive or non-skinned ones are skipped.
            var headModels = generatorProfile.FixedObjects.FirstOrDefault(fo => fo.Category == "Head");
            if (headModels != null)
            {
                foreach (var headModelName in headModels.ModelNames)
                {
                    var headModel = FindNamedTransform(newRoot, headModelName, false);
                    if (headModel == null)
                    {
                        continue;
                    }

                    var headRenderer = headModel.GetComponent<SkinnedMeshRenderer>();
                    if (headRenderer == null)
                    {
                        continue;
                    }

                    foreach (var blendShape in generatorProfile.HeadBlendShapes)
                    {
                        // The key is cast to int and used as the blend shape index, and the value
                        // as its weight.
                        headRenderer.SetBlendShapeWeight((int)blendShape.Key, blendShape.Value);
                    }
                }
            }
            
            // The x component of each Vector2 goes to the first eyelid name in the category and y
            // to the second.
            SetEyeLidRotation(newRoot, "EyeLidTop", generatorProfile.TopEyeLidRotation);
            SetEyeLidRotation(newRoot, "EyeLidBottom", generatorProfile.BottomEyeLidRotation);
        }

        private void SetEyeLidRotation(Transform root, string category, Vector2 leftRight)
        {
            var eyeLid = CharacterModel.ModelGenerator.FixedObjects
                .FirstOrDefault(fo => fo.Category == category);
            // At least two names are needed, and any further names are ignored.
            if (eyeLid == null || eyeLid.ModelNames.Count < 2)
            {
                return;
            }

            SetEyeLidRotation(root, eyeLid.ModelNames[0], leftRight.x);
            SetEyeLidRotation(root, eyeLid.ModelNames[1], leftRight.y);
        }

        public override void Spawned()
        {
            // A valid id overrides any CharacterModel assigned before spawning.
            if (CharacterModelId != ResourceBank.InvalidResourceId)
            {
                CharacterModel = GameManager.GetResource<CharacterModelDefinition>(CharacterModelId);
            }

            if (CharacterModel != null)
            {
                ApplyCharacterModel(CharacterModel);
            }
            
            OnCharacterModelReady?.Invoke();
        }

        /// <summary>
        /// Only the local x angle is replaced, and y and z keep their current values.
        /// </summary>
        private void SetEyeLidRotation(Transform root, string eyeLidName, float xRotation)
        {
            Transform eyeLid = FindNamedTransform(root, eyeLidName, false);
            if (eyeLid == null)
            {
                return;
            }

            Vector3 eulerAngles = eyeLid.localEulerAngles;
            eulerAngles.x = xRotation;
            eyeLid.localEulerAngles = eulerAngles;
        }

        private void Apply(Transform root, CharacterModelDefinition.ObjectMaterials objectMaterials,
            string objectId = null)
        {
            // With no objectId, ObjectId is first treated as a generator category, applying the
            // materials once per model name in it, and otherwise as a literal object name.
            if (string.IsNullOrEmpty(objectId))
            {
                // If we passed in a generator category string, then it will have multiple matches.
                var generatorGroup = CharacterModel.ModelGenerator.FixedObjects
                    .FirstOrDefault(fo => fo.Category == objectMaterials.ObjectId);
                if (generatorGroup != null)
                {
                    foreach (var modelName in generatorGroup.ModelNames)
                    {
                        Apply(root, objectMaterials, modelName);
                    }
                }
                else
                {
                    Apply(root, objectMaterials, objectMaterials.ObjectId);
                }
            }

            // Only active transforms are matched here, so hidden fixed objects keep their
            // materials.
            Transform target = FindNamedTransform(root, objectId, false);
            if (target == null)
            {
                return;
            }

            Renderer renderer = target.GetComponent<Renderer>();
            if (renderer == null)
            {
                return;
            }

            AttachMaterials(renderer, objectMaterials.Materials);
        }

        /// <summary>
        /// Replaces only slots that have a non-null material at the same index, and ignores extra
        /// materials; for example, 3 slots with materials [A, null] give A in slot 0 and keep slots
        /// 1 and 2.
        /// </summary>
        private void AttachMaterials(Renderer target, Material[] materials)
        {
            if (materials != null)
            {
                Material[] sharedMaterials = target.sharedMaterials;
                for (var i = 0; i < sharedMaterials.Length; i++)
                {
                    if (i < materials.Length && materials[i])
                    {
                        sharedMaterials[i] = materials[i];
                    }
                }

                // The sharedMaterials getter returns a copy, so the edited array has to be
                // assigned back.
                target.sharedMaterials = sharedMaterials;
            }

            // The theme colour is applied even when no materials were given.
            ApplyThemeColor(target);
        }

        private void ApplyThemeColor(Renderer target)
        {
            if (PartyId == 0)
            {
                return;
            }

            // Matching is by the renderer's GameObject name, and only the first material is
            // tinted, and only if its shader has _Main_Color; reading materials gives this
            // renderer its own material instances, so the shared assets are not changed.
            if (_coloredModelObjects.Contains(target.name))
            {
                Material[] materials = target.materials;
                if (materials[0].HasColor(MainColor))
                {
                    materials[0].SetColor(MainColor, _themeColor);
                }
            }
        }

        private Transform FindNamedTransform(Transform root, string transformName, bool includeInactive)
        {
            // The search includes root itself, and when names repeat the first transform returned
            // wins.
            return root.GetComponentsInChildren<Transform>(includeInactive).FirstOrDefault(t =>
                t.name == transformName);
        }

        /// <summary>
        /// Walks up from the attribute's parent in the prefab until it finds an ancestor whose name
        /// also exists under newRoot, inactive included, and returns that ancestor with the actor's
        /// same-named transform, or false once it passes the top.
        /// </summary>
        private bool FindMatchingParent(Transform attributeObject, Transform newRoot, out Transform originalParent,
            out Transform newParent)
        {
            if (attributeObject == null || attributeObject.parent == null)
            {
                originalParent = null;
                newParent = null;
                return false;
            }

            var parent = FindAttribute(newRoot.gameObject, attributeObject.transform.parent.name);
            if (parent != null)
            {
                originalParent = attributeObject.transform.parent;
                newParent = parent.transform;
                return true;
            }

            return FindMatchingParent(attributeObject.transform.parent, newRoot, out originalParent, out newParent);
        }

        private GameObject FindAttribute(GameObject model, string attributeName)
        {
            // Returns the first transform with that name, the root object included, whether active
            // or not.
            return model.GetComponentsInChildren<Transform>(true)
                .Where(t => t.name == attributeName)
                .Select(t => t.gameObject)
                .FirstOrDefault();
        }

        /// <summary>
        /// Moves each CharacterModelAttachment under rootBone either onto the Animator's bone for
        /// its BoneId or onto the anchor under target with the same AttachmentId, and logs a
        /// warning for each one that can't be placed.
        /// </summary>
        private void TransformBoneElements(Transform rootBone, Animator targetAnimator, Transform target)
        {
            var toTransform = rootBone.GetComponentsInChildren<CharacterModelAttachment>(true);
            var anchors = target.GetComponentsInChildren<CharacterModelAttachment>(true).ToList();
            toTransform.ForEach(attachment =>
            {
                bool transformed = false;
                switch (attachment.Mode)
                {
                    case CharacterModelAttachment.AttachMode.AnimatorBoneId:
                        // GetBoneTransform returns null when the bone isn't mapped in the avatar,
                        // which leaves the attachment unplaced.
                        Transform boneTransform = targetAnimator.GetBoneTransform(attachment.BoneId);
                        if (boneTransform != null)
                        {
                            attachment.transform.SetParent(boneTransform, false);
                            transformed = true;
                        }

                        break;
                    case CharacterModelAttachment.AttachMode.AttachmentId:
                        if (attachment.HasAttachmentId)
                        {
                            var anchorAttachment =
                                anchors.FirstOrDefault(anchor => anchor.AttachmentId == attachment.AttachmentId);
                            if (anchorAttachment != null)
                            {
                                anchorAttachment.Attach(attachment);
                                transformed = true;
                            }
                        }

                        break;
                }

                if (!transformed)
                {
                    Debug.LogWarning("Unable to move attachment: " + attachment.name + " - " + attachment.AttachmentId);
                }
            });
        }

        public static void RemapSkeleton(SkinnedMeshRenderer renderer, Transform newSkeletonRoot)
        {
            // Duplicate names keep the first transform found and only log a warning.
            var index = new Dictionary<string, Transform>();
            foreach (var t in newSkeletonRoot.GetComponentsInChildren<Transform>(true))
            {
                if (!index.TryAdd(t.name, t))
                {
                    Debug.LogWarning("Duplicate bone name: " + t.name);
                }
            }

            // Bones keep their array positions, so the mesh's bone weights still index the
            // matching bones, and null entries stay null.
            var oldBones = renderer.bones;
            var remapped = new Transform[oldBones.Length];
            for (int i = 0; i < oldBones.Length; i++)
            {
                var old = oldBones[i];
                if (old == null)
                {
                    remapped[i] = null;
                    continue;
                }

                if (index.TryGetValue(old.name, out var mapped))
                {
                    remapped[i] = mapped;
                }
                else
                {
                    // Returning here leaves the renderer's bones and root bone unchanged, even
                    // though earlier entries were already mapped.
                    Debug.LogError("Could not remap bone: " + old?.name);
                    return;
                }
            }

            renderer.bones = remapped;
            renderer.rootBone = newSkeletonRoot;
            renderer.ResetLocalBounds();
        }
    }
}
