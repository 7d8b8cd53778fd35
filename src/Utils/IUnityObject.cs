using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    /// <summary>
    /// Default members assume the implementer is a MonoBehaviour; any other implementer throws an
    /// invalid cast.
    /// </summary>
    public interface IUnityObject
    {
        // Explicit interface implementation doesn't help with autocompletion
        GameObject GameObject => ((MonoBehaviour)this).gameObject;
        Transform Transform => GameObject.transform;
    }
}
