using Bralezo.Scripts;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.Gameplay.Characters.Skull;
using Bralezo.Scripts.Gameplay.GrillDomain;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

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
    
        [Fact]
        public void Pulling_the_grill_lever_opens_the_grill_and_pushing_it_closes_it()
        {
            GameScene.StartSinglePlayer();
            Grill grill = GameManager.Grill;
            var lever = grill.GetComponentInChildren<InteractableLever>();

            lever.TrySetPulled(true);
            EngineLoop.RunFrames(2);
            Assert.True(grill.IsOpen);

            lever.TrySetPulled(false);
            EngineLoop.RunFrames(2);
            Assert.False(grill.IsOpen);
        }
    
        [Fact]
        public void A_dead_player_becomes_a_skull_and_a_band_aid_on_it_brings_them_back()
        {
            GameScene.StartSinglePlayer();
            PlayerActor player = GameManager.LocalPlayer;

            player.LifeStatus.RequestLifeStateChange(player.Object, LifeState.Dead);
            EngineLoop.RunFrames(2);
            var skull = Object.FindAnyObjectByType<PlayerSkull>();
            Assert.Same(player, skull.Player);

            Item bandAid = GameManager.Runner.Spawn(Resources.Load<ItemData>("BandAid").ItemPrefab, skull.transform.position).GetComponent<Item>();
            skull.GetComponent<PlayerSkullReviveInteraction>().PerformInteraction(bandAid);
            EngineLoop.RunFrames(120);
            Assert.Equal(LifeState.Dead, player.LifeStatus.LifeState);
            Assert.Equal(skull.transform.Find("BandAidHolder").position, bandAid.transform.position);

            Assert.True(EngineLoop.RunUntil(() => player.LifeStatus.LifeState == LifeState.Alive, 120));
            EngineLoop.RunFrames(2);
            Assert.True(skull == null && bandAid == null);
        }
    
        [Fact]
        public void Death_spills_blood_that_fades_away_once_cleaned_and_a_plain_knockout_spills_none()
        {
            GameScene.StartSinglePlayer();
            PlayerActor player = GameManager.LocalPlayer;

            player.LifeStatus.RequestLifeStateChange(player.Object, LifeState.KnockedOut);
            EngineLoop.RunFrames(2);
            Assert.Empty(Object.FindObjectsByType<CleanableBlood>());

            player.LifeStatus.RequestLifeStateChange(player.Object, LifeState.Dead);
            EngineLoop.RunFrames(2);
            CleanableBlood[] blood = Object.FindObjectsByType<CleanableBlood>();
            // Two to four puddles, halved in a game of two players or fewer.
            Assert.InRange(blood.Length, 1, 2);

            blood[0].Clean(0.5f);
            EngineLoop.RunFrames(60);
            Assert.True(blood[0] != null && blood[0].CanBeCleaned);
            blood[0].Clean(0.5f);
            EngineLoop.RunFrames(60);
            Assert.True(blood[0] == null);
        }
    }
}
