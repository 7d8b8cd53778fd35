// Stand-in for Opsive.Shared's input, networking, state-system and utility types as callers use them
// (plain: attributes only mark classes; the pool hands out new objects and keeps returned ones).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Opsive.Shared.Input
{
    public interface IPlayerInput
    {
    }
}

namespace Opsive.Shared.Networking
{
    public interface INetworkInfo
    {
        bool IsServerAuthoritative();

        bool IsServer();

        bool HasAuthority();

        bool IsLocalPlayer();

        bool IsSpectator();
    }
}

namespace Opsive.Shared.StateSystem
{
    /// <summary>
    /// Empty in this stub, so no states or presets are ever applied, unlike Opsive's StateBehavior,
    /// which keeps a list of states and changes its values when they activate.
    /// </summary>
    public class StateBehavior : MonoBehaviour
    {
    }

    [Serializable]
    public class StateObject
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AddStateAttribute : Attribute
    {
        public AddStateAttribute(string name, string presetGUID)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RecommendedMovementTypeAttribute : Attribute
    {
        public RecommendedMovementTypeAttribute(Type type)
        {
        }
    }
}

namespace Opsive.Shared.Utility
{
    public static class GenericObjectPool
    {
        private static readonly Dictionary<Type, Stack<object>> s_pooled = new Dictionary<Type, Stack<object>>();

        public static T Get<T>() where T : new() =>
            s_pooled.TryGetValue(typeof(T), out Stack<object> pooled) && pooled.Count > 0 ? (T)pooled.Pop() : new T();

        public static void Return<T>(T obj)
        {
            if (!s_pooled.TryGetValue(typeof(T), out Stack<object> pooled))
            {
                pooled = new Stack<object>();
                s_pooled[typeof(T)] = pooled;
            }

            pooled.Push(obj);
        }
    }
}
