/*
 * Records tween ids so a batch of tweens can be cancelled together, each with its own choice of
 * whether its completion callback fires on cancel.
 */
using System.Collections.Generic;
using GodspearP.GTween;

namespace Bralezo.Scripts.Utils
{
    public sealed class LeanTweenGroup
    {
        readonly List<Entry> _entries = new();

        public LTDescr Add(LTDescr tween, bool completeOnCancel = false)
        {
            _entries.Add(new Entry { Id = tween.id, CallOnCompleteOnCancel = completeOnCancel });
            return tween;
        }

        public void Cancel()
        {
            // Copied and cleared before cancelling, so callbacks that call Add during cancellation
            // don't change the list being walked.
            var entries = _entries.ToArray();
            _entries.Clear();

            foreach (var entry in entries)
            {
                LeanTween.cancel(entry.Id, entry.CallOnCompleteOnCancel);
            }
        }

        struct Entry
        {
            public int Id;
            public bool CallOnCompleteOnCancel;
        }
    }
}
