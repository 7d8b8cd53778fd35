/*
 * Asset describing one NPC activity. It sets how likely the activity is and how often and how soon
 * it may repeat within a visit. It also sets how long an NPC waits at a table before starting it
 * and how long it lasts. GetActivityDuration draws that length from MinMaxDuration.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.Traits
{
    [CreateAssetMenu(menuName = "Bralezo/NPC/Activity Trait")]
    public class NpcActivityTrait : NpcTrait
    {
        [Tooltip("How likely is this activity to happen.")]
        [Range(0, 1)]
        public float Probability = 1;
        
        [Tooltip("If true could be started directly after another activity (eg. first go smoke then play a game).")]
        [FormerlySerializedAs("AllowImmediatelyAfterOtherDistraction")] 
        public bool AllowImmediatelyAfterOtherActivity;
        
        [FormerlySerializedAs("TimesPerSession")]
        [Tooltip("How many times possible in one visit?")]
        public int MaxTimesPerVisit;
        
        [Space]
        [FormerlySerializedAs("MinActivityWaitDuration")]
        [Tooltip("How long to wait before triggering this activity when sitting down waiting for food?")]
        public float MinWaitAtTableDuration = 60;
        
        [Tooltip("How long to wait before allowing the same activity to happen (cooldown).")]
        public float MinDelayBetweenSameActivity = 30;
        
        [Space]
        [Tooltip("How long should activity take?")]
        public Vector2 MinMaxDuration = new(30, 60);
        
        /// <summary>
        /// Picks a float between MinMaxDuration.x and MinMaxDuration.y, so the default (30, 60)
        /// gives a duration anywhere from 30 to 60.
        /// </summary>
        public float GetActivityDuration()
        {
            return Random.Range(MinMaxDuration.x, MinMaxDuration.y);
        }
    }
}
