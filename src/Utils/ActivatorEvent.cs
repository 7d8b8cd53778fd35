/*
 * Keeps an on/off flag and two subscriber lists, one raised on switching on and one on switching
 * off. Repeated Activate or Deactivate calls are ignored, so each list fires only on a real state
 * change. Subscribing can call the callback at once when the flag already matches, so late
 * subscribers catch up.
 */
using System;

namespace Bralezo.Scripts.Utils
{
    public class ActivatorEvent
    {
        bool _isActivated;

        public bool IsActivated => _isActivated;

        private event Action _onActivate;
        private event Action _onDeactivate;

        public void Subscribe(Action callback, bool invokeImmediately = true)
        {
            _onActivate += callback;

            // With invokeImmediately false, the callback only waits for the next change.
            if (_isActivated && invokeImmediately)
                callback?.Invoke();
        }

        public void Unsubscribe(Action callback)
        {
            _onActivate -= callback;
        }

        public void SubscribeDeactivate(Action callback, bool invokeImmediately = true)
        {
            _onDeactivate += callback;

            if (!_isActivated && invokeImmediately)
                callback?.Invoke();
        }

        public void UnsubscribeDeactivate(Action callback)
        {
            _onDeactivate -= callback;
        }

        public void Activate()
        {
            if (_isActivated)
                return;

            _isActivated = true;
            _onActivate?.Invoke();
        }

        public void Deactivate()
        {
            if (!_isActivated)
                return;

            _isActivated = false;
            _onDeactivate?.Invoke();
        }
    }
}
