using Bralezo.Scripts;
using Bralezo.Scripts.Gameplay;
using Fusion;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class SessionTests
    {
        [Fact]
        public void Single_player_start_spawns_the_local_player_and_starts_the_run()
        {
            GameScene.StartSinglePlayer();

            Assert.Equal(GameMode.Single, GameManager.Runner.GameMode);
            Assert.True(GameManager.LocalPlayer.HasInputAuthority);
        }
    }
}
