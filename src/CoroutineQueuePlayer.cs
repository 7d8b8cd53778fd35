/*
 * Runs a queue of coroutines one after another on this MonoBehaviour and returns the holder so
 * callers can append more with Then.
 */
using System.Collections;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class CoroutineQueuePlayer : MonoBehaviour
    {
        private CoroutineQueueHolder _queue;
        private Coroutine _coroutine;
        private int _currentCoroutineIndex;

        public CoroutineQueueHolder Play(IEnumerator coroutine)
        {
            // Calling Play again drops the old queue and stops the running player loop before the
            // new one starts.
            _queue = new CoroutineQueueHolder();
            _queue.Then(coroutine);

            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            
            _coroutine = StartCoroutine(PlayCoroutines());
            // The returned holder shares its list with _queue, so Then calls made on it extend the
            // queue that is playing.
            return _queue;
        }

        private IEnumerator PlayCoroutines()
        {
            if (_queue.Coroutines.Count == 0) 
                yield break;

            _currentCoroutineIndex = 0;
            // Count is read again on each pass, so coroutines added while earlier ones are running
            // are still played.
            while (_currentCoroutineIndex < _queue.Coroutines.Count)
            {
                yield return StartCoroutine(_queue.Coroutines[_currentCoroutineIndex]);
                _currentCoroutineIndex++;
            }
        }
    }
}
