/*
 * Field-only property attribute that carries three automatic-assignment flags, all false by
 * default. It stores them as public fields and performs no lookup itself.
 */
using System;
using UnityEngine;

namespace Bralezo.Scripts.Utils.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class AutoAssignAttribute : PropertyAttribute
    {
        public bool SearchChildren;
        public bool SearchParent;
        public bool AutoAssignInPrefabOnly;

        public AutoAssignAttribute(bool searchChildren = false, bool searchParent = false, bool autoAssignInPrefabOnly = false)
        {
            SearchChildren = searchChildren;
            SearchParent = searchParent;
            AutoAssignInPrefabOnly = autoAssignInPrefabOnly;
        }
    }
}
