using Bralezo.Scripts;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;

namespace Game.Tests
{
    public class HealthAndGrillTests
    {
        [Fact]
        public void Knockout_takes_the_players_controls_and_revive_gives_them_back()
        {
            GameScene.StartSinglePlayer();
            PlayerActor player = GameManager.LocalPlayer;

            player.LifeStatus.RequestLifeStateChange(player.Object, LifeState.KnockedOut);
            EngineLoop.RunFrames(3);
            Assert.Equal(LifeState.KnockedOut, player.LifeStatus.LifeState);
            Assert.False(player.KCC.IsActive);
            Assert.False(player.GetComponent<ActorInputProcessor>().enabled);

            player.LifeStatus.RequestLifeStateChange(player.Object, LifeState.Alive);
            EngineLoop.RunFrames(3);
            Assert.True(player.KCC.IsActive);
            Assert.True(player.GetComponent<ActorInputProcessor>().enabled);
        }
    }
}
