/*
 * Pools copies of a template MonoBehaviour, cloning it under the template's parent in sibling
 * order and reusing the clones by index. Callers fetch controls in order with Get, and
 * MaxFetchedIndex remembers the highest index handed out. An UpdateScope resets that index without
 * releasing anything and lets the caller fetch what it needs. On Dispose it releases only the
 * controls past the last one fetched, so reused items are not switched off and back on. Reset
 * instead releases every pooled control.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    public class ControlList<T> 
        where T : MonoBehaviour
    {
        /// <summary>
        /// Each access resets MaxFetchedIndex and returns the same shared scope object, meant for a
        /// using block.
        /// </summary>
        public ControlListUpdateScope UpdateScope => _updateScope.Reset();

        public List<T> Controls { get; } = new List<T>();

        public int MaxFetchedIndex { get; private set; } = -1;

        readonly T _template;
        readonly Action<T> _onCreate;
        readonly Action<T> _onRelease;
        readonly ControlListUpdateScope _updateScope;

        public ControlList(T template, Action<T> onCreate = null, Action<T> onRelease = null)
        {
            _template = template;
            // The template stays hidden and only serves as the source for clones.
            _template.gameObject.SetActive(false);
            _onCreate = onCreate;
            _onRelease = onRelease ?? ReleaseItem;
            _updateScope = new ControlListUpdateScope(this);
        }

        public T Get() => Get(MaxFetchedIndex + 1);

        public T Get(int controlIndex)
        {
            // Fills every missing slot up to the index. For example, Get(3) on an empty list
            // creates four clones, each placed right after the previous one in the hierarchy.
            while (controlIndex >= Controls.Count) // instantiate new slots if needed
            {
                var lastControl = Controls.Count > 0 ? Controls[^1] : _template;
                var newControl = UnityEngine.Object.Instantiate(_template, _template.transform.parent);
                newControl.transform.MoveAfter(lastControl.transform);

                _onCreate?.Invoke(newControl);
                Controls.Add(newControl);
            }

            MaxFetchedIndex = Math.Max(MaxFetchedIndex, controlIndex);
            return Controls[controlIndex];
        }

        public void Reset()
        {
            MaxFetchedIndex = -1;
            Controls.ForEach(_onRelease);
        }

        void ResetWithoutRelease()
        {
            MaxFetchedIndex = -1;
        }

        void ReleaseItem(T control)
        {
            control.gameObject.SetActive(false);
        }

        void ReleaseUnfetched()
        {
            for (int i = MaxFetchedIndex + 1; i < Controls.Count; i++)
            {
                _onRelease(Controls[i]);
            }
        }

        public T CreateNonPooledItem()
        {
            var newControl = UnityEngine.Object.Instantiate(_template, _template.transform.parent);
            // Not added to Controls, so neither Reset nor the scope ever releases it; the caller
            // owns it.
            _onCreate(newControl);

            return newControl;
        }

        public class ControlListUpdateScope : IDisposable
        {
            readonly ControlList<T> _controlList;

            public ControlListUpdateScope(ControlList<T> controlList)
            {
                _controlList = controlList;
            }

            public ControlListUpdateScope Reset()
            {
                _controlList.ResetWithoutRelease();
                return this;
            }

            public void Dispose()
            {
                _controlList.ReleaseUnfetched();
            }
        }
    }
}
