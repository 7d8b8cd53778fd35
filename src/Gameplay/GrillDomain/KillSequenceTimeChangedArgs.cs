/*
 * Event data for a kill sequence timer: the current time, the maximum time and a flag marking the
 * change as silent. Values are set only through the constructor.
 */
namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    public class KillSequenceTimeChangedArgs
    {
        public KillSequenceTimeChangedArgs(float currentTime, float maxTime, bool isSilentChange)
        {
            CurrentTime = currentTime;
            MaxTime = maxTime;
            IsSilentChange = isSilentChange;
        }

        public float CurrentTime { get; private set; }
        public float MaxTime { get; private set; }
        public bool IsSilentChange { get; private set; }
    }
}
