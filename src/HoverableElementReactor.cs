/*
 * Base component that forwards the Hover event of the required HoverableElement to an abstract
 * OnHover hook. Subclasses overriding Awake or OnDestroy must call the base versions, or the
 * handler is never attached or stays attached.
 */
using System;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts
{
    [RequireComponent(typeof(HoverableElement))]
    public abstract class HoverableElementReactor : MonoBehaviour
    {
        protected HoverableElement HoverableElement { get; private set; }

        protected virtual void Awake()
        {
            HoverableElement = GetComponent<HoverableElement>();

            HoverableElement.Hover += HoverableElement_Hover;
        }

        protected virtual void OnDestroy()
        {
            HoverableElement.Hover -= HoverableElement_Hover;
        }

        private void HoverableElement_Hover(object sender, EventArgs e)
        {
            OnHover();
        }

        protected abstract void OnHover();
    }
}
