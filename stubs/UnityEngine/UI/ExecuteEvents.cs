// Stand-in for UnityEngine.EventSystems' handler interfaces and ExecuteEvents (working: an event sent to a
// GameObject calls the handler interface on each of its active and enabled components).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerMoveHandler : IEventSystemHandler
    {
        void OnPointerMove(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public interface ICancelHandler : IEventSystemHandler
    {
        void OnCancel(BaseEventData eventData);
    }

    /// <summary>
    /// This stub's ExecuteEvents is internal, whereas Unity's is public, and it defines only these
    /// few event functions.
    /// </summary>
    internal static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (handler, data) => handler.OnPointerClick(ValidateEventData<PointerEventData>(data));

        public static EventFunction<ISelectHandler> selectHandler { get; } = (handler, data) => handler.OnSelect(data);

        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (handler, data) => handler.OnDeselect(data);

        public static EventFunction<ISubmitHandler> submitHandler { get; } = (handler, data) => handler.OnSubmit(data);

        public static EventFunction<ICancelHandler> cancelHandler { get; } = (handler, data) => handler.OnCancel(data);

        private static T ValidateEventData<T>(BaseEventData data) where T : class =>
            data as T ?? throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");

        /// <summary>
        /// Calls the functor on every component of the target that implements T and is active and enabled;
        /// returns whether there was one. A handler's exception is logged and the others still run.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }

            var handlers = new List<T>();
            foreach (Component component in target.Components)
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(handler);
                }
            }

            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            return handlers.Count > 0;
        }
    }
}
