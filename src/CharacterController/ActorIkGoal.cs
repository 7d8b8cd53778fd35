/*
 * Names the four IK goals: both feet and both hands.
 */
namespace Bralezo.Scripts.CharacterController {
    public enum ActorIkGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand
    }
}
