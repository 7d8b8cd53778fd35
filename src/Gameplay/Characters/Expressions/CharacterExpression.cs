/*
 * Asset for one facial expression: an optional SALSA emote, whether head and eye look-at may stay
 * on, and whether hypnotized eyes show.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Expressions
{
    [CreateAssetMenu(menuName = "Bralezo/Characters/Character Expression")]
    public class CharacterExpression : ScriptableObject
    {
        public string SalsaEmoteName;

        [Tooltip("Should head look at work while this expression is active?")]
        public bool AllowHeadLookAt;

        [Tooltip("Should eyes look at work while this expression is active?")]
        public bool AllowEyesLookAt;

        public bool ShowHypnotizedEyes;
        
        /// <summary>
        /// A negative value, including the default of -1, leaves SALSA's analysis settings alone.
        /// </summary>
        [Tooltip("Expression value to be passed to the salsa component.")]
        public float SalsaAnalysisValue = -1;
    }
}
