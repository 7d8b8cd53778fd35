// Stand-in for FMOD for Unity's RuntimeManager, RuntimeUtils, EventReference and StudioListener (plain: the
// systems are always initialised; events and buses are made on first use from their path and hold what is
// set on them; attaching an instance to an object only records the object and its position).
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public FMOD.GUID Guid;
        public string Path;

        public bool IsNull => string.IsNullOrEmpty(Path) && Guid.IsNull;

        // The key an event is known by here: its path, else its GUID.
        internal string Key => !string.IsNullOrEmpty(Path) ? Path : $"{{{Guid.Data1:x8}-{Guid.Data2:x8}-{Guid.Data3:x8}-{Guid.Data4:x8}}}";
    }

    public class RuntimeManager : MonoBehaviour
    {
        private static readonly Dictionary<IntPtr, GameObject> s_attached = new Dictionary<IntPtr, GameObject>();

        public static bool IsInitialized => true;

        public static FMOD.System CoreSystem { get; } = new FMOD.System(new IntPtr(1));

        public static FMOD.Studio.System StudioSystem { get; } = new FMOD.Studio.System(new IntPtr(2));

        internal static GameObject AttachedObject(EventInstance instance) =>
            s_attached.TryGetValue(instance.handle, out GameObject attached) ? attached : null;

        public static EventDescription GetEventDescription(EventReference eventReference) =>
            eventReference.IsNull ? default : EventDescription.ForPath(eventReference.Key);

        // A null reference names no event, so the instance is not valid.
        public static EventInstance CreateInstance(EventReference eventReference)
        {
            GetEventDescription(eventReference).createInstance(out EventInstance instance);
            return instance;
        }

        public static Bus GetBus(string path)
        {
            StudioSystem.getBus(path, out Bus bus);
            return bus;
        }

        public static void AttachInstanceToGameObject(EventInstance instance, GameObject gameObject, bool nonRigidbodyVelocity = false)
        {
            s_attached[instance.handle] = gameObject;
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform));
        }

        public static void AttachInstanceToGameObject(EventInstance instance, GameObject gameObject, Rigidbody rigidBody) =>
            AttachInstanceToGameObject(instance, gameObject);

        public static void DetachInstanceFromGameObject(EventInstance instance) => s_attached.Remove(instance.handle);
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 position) =>
            new FMOD.ATTRIBUTES_3D { position = new FMOD.VECTOR { x = position.x, y = position.y, z = position.z } };

        public static FMOD.ATTRIBUTES_3D To3DAttributes(Transform transform) => To3DAttributes(transform.position);
    }

    public class StudioListener : MonoBehaviour
    {
    }
}
