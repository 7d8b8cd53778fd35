/*
 * A bar divider exposing its GameObject and RectTransform, notified when the bar passes it.
 */
using UnityEngine;

namespace Bralezo.Scripts {
    public interface IUiBarDividerObject {
        GameObject GameObject { get; }

        RectTransform RectTransform { get; }

        void UiBarPassedDivider ();
    }
}
