/*
 * Exposes the Fusion NetworkObject behind a KCC platform.
 */
namespace Fusion.Addons.KCC {
  public interface IPlatform {
    // PROPERTIES

    NetworkObject Object { get; }
  }
}
