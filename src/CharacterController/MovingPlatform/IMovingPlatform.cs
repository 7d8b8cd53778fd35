using Fusion.Addons.KCC;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.MovingPlatform
{
    /// <summary>
    /// A platform that carries what stands on it; trackers and items follow its transform.
    /// </summary>
    public interface IMovingPlatform : IPlatform
    {
        Transform Transform => ((Component)this).transform;
    }
}
