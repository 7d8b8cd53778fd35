/*
 * Receives a KCC and its data together with a platform's position and rotation deltas.
 */
using UnityEngine;

namespace Fusion.Addons.KCC {
  public interface IPlatformListener {
    // PUBLIC METHODS

    void OnTransform(KCC kcc, KCCData data, Vector3 positionDelta, Quaternion rotationDelta);
  }
}
