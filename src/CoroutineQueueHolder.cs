/*
 * Collects coroutines in order so a CoroutineQueuePlayer can run them one after another.
 */
using System.Collections;
using System.Collections.Generic;

namespace Bralezo.Scripts
{
    public struct CoroutineQueueHolder
    {
        private List<IEnumerator> _coroutines;

        /// <summary>
        /// Then returns a copy of the struct, but every copy holds the same list once it exists, so
        /// chained calls all add to one queue.
        /// </summary>
        public CoroutineQueueHolder Then(IEnumerator coroutine)
        {
            if (_coroutines == null)
            {
                _coroutines = new List<IEnumerator>();
            }

            _coroutines.Add(coroutine);
            return this;
        }

        public IReadOnlyList<IEnumerator> Coroutines => _coroutines;
    }
}
