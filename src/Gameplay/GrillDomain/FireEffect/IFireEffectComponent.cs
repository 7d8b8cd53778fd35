/*
 * Controls a fire effect's brightness and switches it on or off, optionally silently.
 */
namespace Bralezo.Scripts.Gameplay.GrillDomain.FireEffect {
    public interface IFireEffectComponent
    {
        void SetBrightness(float intensity);
		void TurnOnOff(bool isOn, bool isSilent);
    }
}
