/*
 * Reads and writes a KCC property as WordCount raw ints, and interpolates it between buffers.
 */
namespace Fusion.Addons.KCC {
  public interface IKCCNetworkProperty {
    // PROPERTIES

    int WordCount { get; }

    // PUBLIC METHODS

    unsafe void Read(int* ptr);

    unsafe void Write(int* ptr);


    void Interpolate(KCCInterpolationInfo interpolationInfo);
  }
}
