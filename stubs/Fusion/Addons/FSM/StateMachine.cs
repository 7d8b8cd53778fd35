// Stand-in for Fusion's FSM addon (working: a StateMachineController on the object collects the machines of its
// IStateMachineOwner components when spawned, and runs them each tick (after the object's other behaviours, so
// the transitions they ask for are in place) and each render; despawned, it calls the states' OnDeinitialize.
// A machine starts in its default state (the first one); TryActivateState switches when the active state may exit
// and the next may enter, the Force variants switch anyway, deactivating a state goes back to the default one. A
// state's child machines (OnCollectChildStateMachines) run only while it is active: they start again from their
// default state each time it is entered (before its OnEnterState) and leave their state when it exits. Render
// calls OnExitStateRender/OnEnterStateRender for the switches since the last render, then OnRender).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fusion.Addons.FSM
{
    public interface IState
    {
        int StateId { get; }
    }

    public interface IStateMachine
    {
        string Name { get; }
    }

    public interface IStateMachineOwner
    {
        void CollectStateMachines(List<IStateMachine> stateMachines);
    }

    /// <summary>
    /// What a machine calls on its states (the states' hooks are protected).
    /// </summary>
    internal interface IStateHooks
    {
        void Bind(object machine, int stateId);

        void Initialize();

        void Deinitialize(bool hasState);

        void CollectChildren(List<IStateMachine> machines);

        bool CanEnter();

        bool CanExit(IState nextState);

        void Enter();

        void Exit();

        void FixedUpdate();

        void EnterRender();

        void ExitRender();

        void Render();
    }

    internal interface IRunnableStateMachine : IStateMachine
    {
        void Initialize(NetworkRunner runner);

        void Deinitialize(bool hasState);

        void Start();

        void Stop();

        void FixedUpdateNetwork();

        void Render();
    }

    public class StateMachine<TState> : IRunnableStateMachine where TState : class, IState
    {
        private const int NoState = -1;

        private readonly List<IRunnableStateMachine>[] _children;
        private NetworkRunner _runner;
        private int _stateStartTick;
        private int _activations;
        private int _renderedStateId = NoState;
        private int _renderedActivation;

        public StateMachine(string name, params TState[] states)
        {
            Name = name;
            States = states ?? Array.Empty<TState>();
            _children = new List<IRunnableStateMachine>[States.Length];
            for (int i = 0; i < States.Length; i++)
            {
                Hooks(States[i]).Bind(this, i);
            }
        }

        public string Name { get; }

        public TState[] States { get; }

        public int ActiveStateId { get; private set; } = NoState;

        public int PreviousStateId { get; private set; } = NoState;

        public int DefaultStateId => 0;

        public TState ActiveState => ActiveStateId >= 0 ? States[ActiveStateId] : null;

        public TState PreviousState => PreviousStateId >= 0 ? States[PreviousStateId] : null;

        /// <summary>
        /// Ticks since the active state was entered.
        /// </summary>
        public int StateTicks => _runner != null ? _runner.Tick - _stateStartTick : 0;

        public float StateTime => _runner != null ? StateTicks * _runner.DeltaTime : 0f;

        public bool TryActivateState(int stateId, bool allowReset = false)
        {
            if (stateId < 0 || stateId >= States.Length || (stateId == ActiveStateId && !allowReset))
            {
                return false;
            }

            TState next = States[stateId];
            TState active = ActiveState;
            if (active != null && !Hooks(active).CanExit(next))
            {
                return false;
            }

            if (!Hooks(next).CanEnter())
            {
                return false;
            }

            Switch(stateId);
            return true;
        }

        public bool TryActivateState(TState state, bool allowReset = false) => TryActivateState(IdOf(state), allowReset);

        public bool TryActivateState<T>(bool allowReset = false) where T : IState => TryActivateState(IdOf<T>(), allowReset);

        public void ForceActivateState(int stateId, bool allowReset = false)
        {
            if (stateId >= 0 && stateId < States.Length && (stateId != ActiveStateId || allowReset))
            {
                Switch(stateId);
            }
        }

        public void ForceActivateState<T>(bool allowReset = false) where T : IState => ForceActivateState(IdOf<T>(), allowReset);

        /// <summary>
        /// Leaves the state for the default one, if the state is the active one and not the default.
        /// </summary>
        public bool TryDeactivateState(int stateId) =>
            stateId == ActiveStateId && stateId != DefaultStateId && TryActivateState(DefaultStateId);

        public void ForceDeactivateState(int stateId)
        {
            if (stateId == ActiveStateId && stateId != DefaultStateId)
            {
                Switch(DefaultStateId);
            }
        }

        public bool TryToggleState(int stateId, bool value) => value ? TryActivateState(stateId) : TryDeactivateState(stateId);

        public bool TryToggleState(TState state, bool value) => TryToggleState(IdOf(state), value);

        public void ForceToggleState(int stateId, bool value)
        {
            if (value)
            {
                ForceActivateState(stateId);
            }
            else
            {
                ForceDeactivateState(stateId);
            }
        }

        public void ForceToggleState<T>(bool value) where T : IState => ForceToggleState(IdOf<T>(), value);

        private static IStateHooks Hooks(TState state) =>
            state as IStateHooks ?? throw new InvalidOperationException($"{state?.GetType().Name} is not a State or a StateBehaviour.");

        private int IdOf(TState state) => state == null ? NoState : Array.IndexOf(States, state);

        private int IdOf<T>() where T : IState => Array.FindIndex(States, s => s is T);

        private void Switch(int stateId)
        {
            TState previous = ActiveState;
            if (previous != null)
            {
                Hooks(previous).Exit();
                StopChildren(ActiveStateId);
            }

            PreviousStateId = ActiveStateId;
            ActiveStateId = stateId;
            _stateStartTick = _runner != null ? _runner.Tick : 0;
            _activations++;

            // The entered state's child machines start from their default states before its OnEnterState,
            // so the state can pick another child state there.
            foreach (IRunnableStateMachine child in Children(stateId))
            {
                child.Start();
            }

            Hooks(States[stateId]).Enter();
        }

        private List<IRunnableStateMachine> Children(int stateId) =>
            stateId >= 0 && _children[stateId] != null ? _children[stateId] : new List<IRunnableStateMachine>();

        private void StopChildren(int stateId)
        {
            foreach (IRunnableStateMachine child in Children(stateId))
            {
                child.Stop();
            }
        }

        void IRunnableStateMachine.Initialize(NetworkRunner runner)
        {
            _runner = runner;
            for (int i = 0; i < States.Length; i++)
            {
                IStateHooks state = Hooks(States[i]);
                state.Initialize();
                var collected = new List<IStateMachine>();
                state.CollectChildren(collected);
                _children[i] = new List<IRunnableStateMachine>();
                foreach (IStateMachine machine in collected)
                {
                    if (machine is IRunnableStateMachine child)
                    {
                        _children[i].Add(child);
                        child.Initialize(runner);
                    }
                }
            }
        }

        void IRunnableStateMachine.Deinitialize(bool hasState)
        {
            for (int i = 0; i < States.Length; i++)
            {
                foreach (IRunnableStateMachine child in Children(i))
                {
                    child.Deinitialize(hasState);
                }

                Hooks(States[i]).Deinitialize(hasState);
            }
        }

        void IRunnableStateMachine.Start()
        {
            if (States.Length > 0)
            {
                ForceActivateState(DefaultStateId, true);
            }
        }

        void IRunnableStateMachine.Stop()
        {
            TState active = ActiveState;
            if (active == null)
            {
                return;
            }

            Hooks(active).Exit();
            StopChildren(ActiveStateId);
            PreviousStateId = ActiveStateId;
            ActiveStateId = NoState;
            _activations++;
        }

        void IRunnableStateMachine.FixedUpdateNetwork()
        {
            TState active = ActiveState;
            if (active == null)
            {
                return;
            }

            Hooks(active).FixedUpdate();
            foreach (IRunnableStateMachine child in Children(ActiveStateId).ToArray())
            {
                child.FixedUpdateNetwork();
            }
        }

        void IRunnableStateMachine.Render()
        {
            if (_renderedStateId != ActiveStateId || _renderedActivation != _activations)
            {
                if (_renderedStateId >= 0)
                {
                    Hooks(States[_renderedStateId]).ExitRender();
                }

                if (ActiveStateId >= 0)
                {
                    Hooks(States[ActiveStateId]).EnterRender();
                }

                _renderedStateId = ActiveStateId;
                _renderedActivation = _activations;
            }

            if (ActiveStateId >= 0)
            {
                Hooks(States[ActiveStateId]).Render();
            }

            // Every child machine renders, so one whose parent state has exited still gets its exit render.
            foreach (List<IRunnableStateMachine> children in _children)
            {
                foreach (IRunnableStateMachine child in children ?? new List<IRunnableStateMachine>())
                {
                    child.Render();
                }
            }
        }

        public override string ToString() => $"{Name} ({(ActiveState != null ? ActiveState.GetType().Name : "no state")})";
    }

    /// <summary>
    /// Runs the state machines of the IStateMachineOwner components of its NetworkObject; it ticks (and is spawned)
    /// after the object's other behaviours.
    /// </summary>
    [DefaultExecutionOrder(10000)]
    public class StateMachineController : NetworkBehaviour
    {
        private readonly List<IRunnableStateMachine> _machines = new List<IRunnableStateMachine>();

        public override void Spawned()
        {
            _machines.Clear();
            var collected = new List<IStateMachine>();
            GameObject root = Object != null ? Object.gameObject : gameObject;
            foreach (IStateMachineOwner owner in root.GetComponentsInChildren<IStateMachineOwner>(true))
            {
                NetworkRunner.Call(this, () => owner.CollectStateMachines(collected));
            }

            foreach (IStateMachine machine in collected)
            {
                if (machine is IRunnableStateMachine runnable)
                {
                    _machines.Add(runnable);
                    NetworkRunner.Call(this, () => runnable.Initialize(Runner));
                }
            }

            foreach (IRunnableStateMachine machine in _machines)
            {
                NetworkRunner.Call(this, machine.Start);
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            foreach (IRunnableStateMachine machine in _machines.ToArray())
            {
                NetworkRunner.Call(this, () => machine.Deinitialize(hasState));
            }

            _machines.Clear();
        }

        public override void FixedUpdateNetwork()
        {
            foreach (IRunnableStateMachine machine in _machines.ToArray())
            {
                NetworkRunner.Call(this, machine.FixedUpdateNetwork);
            }
        }

        public override void Render()
        {
            foreach (IRunnableStateMachine machine in _machines.ToArray())
            {
                NetworkRunner.Call(this, machine.Render);
            }
        }
    }
}
