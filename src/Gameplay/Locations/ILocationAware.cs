/*
 * Exposes the Location of an object through a ValueReference wrapper.
 */
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.ValueReferences;

namespace Bralezo.Scripts.Gameplay.Locations {
    public interface ILocationAware : IUnityObject
    {
        ValueReference<Location> Location { get; }
    }
}
