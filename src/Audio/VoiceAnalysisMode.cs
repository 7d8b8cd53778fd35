/*
 * Selects peak or RMS measurement when analysing voice signal level.
 */
namespace Bralezo.Scripts.Audio {
    public enum VoiceAnalysisMode
    {
        Peak,
        Rms,
    }
}
