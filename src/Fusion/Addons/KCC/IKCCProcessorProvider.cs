/*
 * A KCC interaction provider that hands out its IKCCProcessor.
 */
namespace Fusion.Addons.KCC {
  public interface IKCCProcessorProvider : IKCCInteractionProvider {
    // PUBLIC METHODS

    IKCCProcessor GetProcessor();
  }
}
