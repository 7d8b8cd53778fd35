// Stand-in for Fusion's KCC processors and stages (kept plain: a processor is a component under the KCC's object;
// the KCC calls OnEnter once, then each tick the stages the processor implements, by priority. EnvironmentProcessor
// gives the base speed and turns the input direction into the kinematic velocity. Platforms are not tracked).
using System;
using UnityEngine;

namespace Fusion.Addons.KCC
{
    public interface IKCCProcessor
    {
    }

    public interface IKCCInteractionProvider
    {
    }

    public interface IKCCStage<TStage> where TStage : IKCCStage<TStage>
    {
        void Execute(TStage stage, KCC kcc, KCCData data);
    }

    public interface ISetKinematicSpeed : IKCCStage<ISetKinematicSpeed>
    {
    }

    public interface ISetKinematicVelocity : IKCCStage<ISetKinematicVelocity>
    {
    }

    /// <summary>
    /// What the KCC calls on a processor.
    /// </summary>
    internal interface IKCCProcessorHooks
    {
        float GetPriority(KCC kcc);

        void OnEnter(KCC kcc, KCCData data);
    }

    public abstract class KCCProcessor : MonoBehaviour, IKCCProcessor, IKCCProcessorHooks
    {
        public virtual float GetPriority(KCC kcc) => 0f;

        public virtual void OnEnter(KCC kcc, KCCData data)
        {
        }
    }

    public abstract class NetworkKCCProcessor : NetworkBehaviour, IKCCProcessor, IKCCProcessorHooks
    {
        public virtual float GetPriority(KCC kcc) => 0f;

        public virtual void OnEnter(KCC kcc, KCCData data)
        {
        }
    }

    /// <summary>
    /// The base movement: KinematicSpeed as the speed, the input direction times the speed as the velocity.
    /// </summary>
    public class EnvironmentProcessor : KCCProcessor, ISetKinematicSpeed, ISetKinematicVelocity
    {
        public static readonly float DefaultPriority = 1000f;

        [SerializeField] private float _kinematicSpeed = 8f;

        public float KinematicSpeed
        {
            get => _kinematicSpeed;
            set => _kinematicSpeed = value;
        }

        public override float GetPriority(KCC kcc) => DefaultPriority;

        public void Execute(ISetKinematicSpeed stage, KCC kcc, KCCData data) => data.KinematicSpeed = _kinematicSpeed;

        public void Execute(ISetKinematicVelocity stage, KCC kcc, KCCData data) => data.KinematicVelocity = data.InputDirection * data.KinematicSpeed;
    }

    /// <summary>
    /// Fusion's moving-platform processor; platforms are not tracked here.
    /// </summary>
    public class PlatformProcessor : NetworkKCCProcessor
    {
        [Serializable]
        public struct Platform : INetworkStruct
        {
        }
    }

    /// <summary>
    /// Adds up values (look deltas) between ticks; a tick takes what was added and starts again (no smoothing).
    /// </summary>
    public class Vector2Accumulator
    {
        public Vector2Accumulator(float smoothingWindow, bool smoothing)
        {
        }

        public Vector2 AccumulatedValue { get; private set; }

        public void Accumulate(Vector2 value) => AccumulatedValue += value;

        public void Clear() => AccumulatedValue = Vector2.zero;

        public Vector2 ConsumeTickAligned(NetworkRunner runner)
        {
            Vector2 value = AccumulatedValue;
            AccumulatedValue = Vector2.zero;
            return value;
        }
    }
}
