// Stand-in for UnityEngine's Animator and its enums and assets (plain: it plays nothing; it keeps the
// parameters, IK goals and settings set on it and reads them back).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate,
        CullUpdateTransforms,
        CullCompletely
    }

    public enum AvatarIKGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand
    }

    public enum HumanBodyBones
    {
        Hips,
        LeftUpperLeg,
        RightUpperLeg,
        LeftLowerLeg,
        RightLowerLeg,
        LeftFoot,
        RightFoot,
        Spine,
        Chest,
        Neck,
        Head,
        LeftShoulder,
        RightShoulder,
        LeftUpperArm,
        RightUpperArm,
        LeftLowerArm,
        RightLowerArm,
        LeftHand,
        RightHand,
        LeftToes,
        RightToes,
        LeftEye,
        RightEye,
        Jaw,
        UpperChest = 54
    }

    public class RuntimeAnimatorController : Object
    {
        protected RuntimeAnimatorController()
        {
        }
    }

    public class Avatar : Object
    {
        internal Avatar()
        {
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _integers = new Dictionary<int, int>();
        private readonly HashSet<int> _triggers = new HashSet<int>();
        private readonly Dictionary<AvatarIKGoal, IkGoal> _ik = new Dictionary<AvatarIKGoal, IkGoal>();

        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        [field: SerializeField] public Avatar avatar { get; set; }

        [field: SerializeField] public AnimatorCullingMode cullingMode { get; set; }

        public float speed { get; set; } = 1f;

        /// <summary>The state last asked for by Play, per layer (0 when none).</summary>
        internal readonly Dictionary<int, int> PlayedStates = new Dictionary<int, int>();

        internal Vector3 LookAtPosition;
        internal float LookAtWeight;

        /// <summary>A stable hash of the name (FNV-1a); the same name always gives the same id.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                // Unity's Animator.StringToHash uses a different hash, so ids copied from Unity as
                // numbers will not match names hashed here.
                uint hash = 2166136261;
                foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
                {
                    hash = (hash ^ b) * 16777619;
                }

                return (int)hash;
            }
        }

        public bool GetBool(string name) => GetBool(StringToHash(name));

        /// <summary>
        /// Any id reads back its default until set and is stored when set, whereas Unity warns when
        /// the controller has no parameter with that id.
        /// </summary>
        public bool GetBool(int id) => _bools.TryGetValue(id, out bool value) && value;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value) => _bools[id] = value;

        public float GetFloat(string name) => GetFloat(StringToHash(name));

        public float GetFloat(int id) => _floats.TryGetValue(id, out float value) ? value : 0f;

        public void SetFloat(int id, float value) => _floats[id] = value;

        // Damping is not simulated: the value is taken at once.
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => _floats[id] = value;

        public int GetInteger(string name) => GetInteger(StringToHash(name));

        public int GetInteger(int id) => _integers.TryGetValue(id, out int value) ? value : 0;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);

        public void SetInteger(int id, int value) => _integers[id] = value;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id) => _triggers.Add(id);

        /// <summary>Whether a trigger was set (no state machine consumes triggers here).</summary>
        internal bool IsTriggerSet(int id) => _triggers.Contains(id);

        /// <summary>
        /// Layer -1, which Unity takes as the first layer holding that state, is kept as layer 0,
        /// and normalizedTime is ignored.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            PlayedStates[Math.Max(layer, 0)] = stateNameHash;

        /// <summary>
        /// No avatar mapping here: the bone is the first descendant named as the bone ("RightHand"), else null.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string boneName = humanBoneId.ToString();
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                if (child.name == boneName)
                {
                    return child;
                }
            }

            return null;
        }

        internal IkGoal Ik(AvatarIKGoal goal)
        {
            if (!_ik.TryGetValue(goal, out IkGoal ik))
            {
                ik = new IkGoal { Rotation = Quaternion.identity };
                _ik[goal] = ik;
            }

            return ik;
        }

        /// <summary>
        /// Unity accepts IK goals only inside OnAnimatorIK and logs an error otherwise, while this
        /// stub stores them whenever it is called.
        /// </summary>
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => Ik(goal).Position = goalPosition;

        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => Ik(goal).Rotation = goalRotation;

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => Ik(goal).PositionWeight = value;

        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => Ik(goal).RotationWeight = value;

        public void SetLookAtPosition(Vector3 lookAtPosition) => LookAtPosition = lookAtPosition;

        /// <summary>
        /// Only weight is kept; the body, head, eyes and clamp weights are ignored.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) =>
            LookAtWeight = weight;

        /// <summary>What was last set for an IK goal (kept; nothing applies it).</summary>
        internal sealed class IkGoal
        {
            public Vector3 Position;
            public Quaternion Rotation;
            public float PositionWeight;
            public float RotationWeight;
        }
    }

    public struct AnimatorClipInfo
    {
        internal float Weight;

        public float weight => Weight;
    }

    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; } = "";

        public AnimatorClipInfo animatorClipInfo { get; internal set; }
    }
}
