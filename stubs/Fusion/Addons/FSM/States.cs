// Stand-in for Fusion's FSM addon states (working: State is a plain object state, StateBehaviour a state that is a
// NetworkBehaviour; the machine that holds them calls their hooks, see StateMachine.cs).
using System.Collections.Generic;
using UnityEngine;

namespace Fusion.Addons.FSM
{
    public abstract class State : IState
    {
        public int StateId { get; private set; } = -1;

        internal void SetId(int stateId) => StateId = stateId;
    }

    public abstract class State<TState> : State, IStateHooks where TState : State<TState>
    {
        public StateMachine<TState> Machine { get; private set; }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnDeinitialize(bool hasState)
        {
        }

        protected virtual void OnCollectChildStateMachines(List<IStateMachine> stateMachines)
        {
        }

        protected virtual bool CanEnterState() => true;

        protected virtual bool CanExitState(IState nextState) => true;

        protected virtual void OnEnterState()
        {
        }

        protected virtual void OnFixedUpdate()
        {
        }

        protected virtual void OnExitState()
        {
        }

        protected virtual void OnEnterStateRender()
        {
        }

        protected virtual void OnRender()
        {
        }

        protected virtual void OnExitStateRender()
        {
        }

        void IStateHooks.Bind(object machine, int stateId)
        {
            Machine = (StateMachine<TState>)machine;
            SetId(stateId);
        }

        void IStateHooks.Initialize() => OnInitialize();

        void IStateHooks.Deinitialize(bool hasState) => OnDeinitialize(hasState);

        void IStateHooks.CollectChildren(List<IStateMachine> machines) => OnCollectChildStateMachines(machines);

        bool IStateHooks.CanEnter() => CanEnterState();

        bool IStateHooks.CanExit(IState nextState) => CanExitState(nextState);

        void IStateHooks.Enter() => OnEnterState();

        void IStateHooks.Exit() => OnExitState();

        void IStateHooks.FixedUpdate() => OnFixedUpdate();

        void IStateHooks.EnterRender() => OnEnterStateRender();

        void IStateHooks.ExitRender() => OnExitStateRender();

        void IStateHooks.Render() => OnRender();
    }

    public abstract class StateBehaviour : NetworkBehaviour, IState
    {
        [SerializeField] private int _priority;

        public int StateId { get; private set; } = -1;

        /// <summary>
        /// Set on the component (data asset field "_priority"); states compare it to decide who may take over.
        /// </summary>
        public int Priority => _priority;

        internal void SetId(int stateId) => StateId = stateId;
    }

    public abstract class StateBehaviour<TState> : StateBehaviour, IStateHooks where TState : StateBehaviour<TState>
    {
        public StateMachine<TState> Machine { get; private set; }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnCollectChildStateMachines(List<IStateMachine> stateMachines)
        {
        }

        protected virtual bool CanEnterState() => true;

        protected virtual bool CanExitState(TState nextState) => true;

        protected virtual void OnEnterState()
        {
        }

        protected virtual void OnFixedUpdate()
        {
        }

        protected virtual void OnExitState()
        {
        }

        protected virtual void OnEnterStateRender()
        {
        }

        protected virtual void OnRender()
        {
        }

        protected virtual void OnExitStateRender()
        {
        }

        void IStateHooks.Bind(object machine, int stateId)
        {
            Machine = (StateMachine<TState>)machine;
            SetId(stateId);
        }

        void IStateHooks.Initialize() => OnInitialize();

        void IStateHooks.Deinitialize(bool hasState)
        {
        }

        void IStateHooks.CollectChildren(List<IStateMachine> machines) => OnCollectChildStateMachines(machines);

        bool IStateHooks.CanEnter() => CanEnterState();

        bool IStateHooks.CanExit(IState nextState) => CanExitState(nextState as TState);

        void IStateHooks.Enter() => OnEnterState();

        void IStateHooks.Exit() => OnExitState();

        void IStateHooks.FixedUpdate() => OnFixedUpdate();

        void IStateHooks.EnterRender() => OnEnterStateRender();

        void IStateHooks.ExitRender() => OnExitStateRender();

        void IStateHooks.Render() => OnRender();
    }
}
