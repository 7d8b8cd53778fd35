// Stand-in for Photon Fusion's attributes (working: [Networked], [Capacity] and [OnChangedRender] are read by the
// stand-in runner; [Rpc] and the weaver/inspector attributes are only markers: an [Rpc] method called here runs
// here, since this process is every target).
using System;

namespace Fusion
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NetworkedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class CapacityAttribute : Attribute
    {
        public CapacityAttribute(int length)
        {
            Length = length;
        }

        public int Length { get; }
    }

    /// <summary>
    /// Names the method the runner calls in the render phase after the property changed; the method may take the
    /// NetworkBehaviourBuffer that holds the values from before the change.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OnChangedRenderAttribute : Attribute
    {
        public OnChangedRenderAttribute(string methodName)
        {
            MethodName = methodName;
        }

        public string MethodName { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SmoothedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class UnitySerializeFieldAttribute : Attribute
    {
    }

    [Flags]
    public enum RpcSources
    {
        StateAuthority = 1,
        InputAuthority = 2,
        Proxies = 4,
        All = StateAuthority | InputAuthority | Proxies
    }

    [Flags]
    public enum RpcTargets
    {
        StateAuthority = 1,
        InputAuthority = 2,
        Proxies = 4,
        All = StateAuthority | InputAuthority | Proxies
    }

    public enum RpcChannel
    {
        Reliable = 0,
        Unreliable = 1
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        public RpcAttribute()
            : this(RpcSources.All, RpcTargets.All)
        {
        }

        public RpcAttribute(RpcSources sources, RpcTargets targets)
        {
            Sources = sources;
            Targets = targets;
        }

        public RpcSources Sources { get; }

        public RpcTargets Targets { get; }

        public bool InvokeLocal { get; set; } = true;

        public bool TickAligned { get; set; } = true;

        public RpcChannel Channel { get; set; }
    }

    public enum CompareOperator
    {
        Equal,
        NotEqual,
        Less,
        LessOrEqual,
        GreaterOrEqual,
        Greater
    }

    public enum DrawIfMode
    {
        ReadOnly,
        Hide
    }

    /// <summary>
    /// Inspector-only: shows a member depending on another one.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class DrawIfAttribute : Attribute
    {
        public DrawIfAttribute(string conditionMember)
            : this(conditionMember, true)
        {
        }

        public DrawIfAttribute(string conditionMember, bool compareToValue)
            : this(conditionMember, compareToValue, CompareOperator.Equal, DrawIfMode.ReadOnly)
        {
        }

        public DrawIfAttribute(string conditionMember, bool compareToValue, CompareOperator compare, DrawIfMode mode)
        {
            ConditionMember = conditionMember;
            CompareToValue = compareToValue;
            Compare = compare;
            Mode = mode;
        }

        public string ConditionMember { get; }

        public bool CompareToValue { get; }

        public CompareOperator Compare { get; }

        public DrawIfMode Mode { get; }
    }

    // Markers the Fusion weaver puts on the code it generates.
    [AttributeUsage(AttributeTargets.All)]
    public sealed class WeaverGeneratedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NetworkBehaviourWeavedAttribute : Attribute
    {
        public NetworkBehaviourWeavedAttribute(int wordCount)
        {
            WordCount = wordCount;
        }

        public int WordCount { get; }
    }

    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class NetworkStructWeavedAttribute : Attribute
    {
        public NetworkStructWeavedAttribute(int wordCount)
        {
            WordCount = wordCount;
        }

        public int WordCount { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DefaultForPropertyAttribute : Attribute
    {
        public DefaultForPropertyAttribute(string propertyName, int wordOffset, int wordCount)
        {
            PropertyName = propertyName;
            WordOffset = wordOffset;
            WordCount = wordCount;
        }

        public string PropertyName { get; }

        public int WordOffset { get; }

        public int WordCount { get; }
    }

    public static class Assert
    {
        public static void Always(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }
    }
}
