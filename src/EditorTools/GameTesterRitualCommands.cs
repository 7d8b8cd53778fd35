/*
 * Editor testing hooks for game state, rituals, rewards and god events, all routed through
 * GameManager. Most actions are queued with TaskScheduler.ScheduleNetworkUpdate and run later
 * inside a network update. StartRitual and GenerateRitualSelection instead call the ritual system
 * immediately. The serialized ritual number, god and configuration are used only by StartRitual.
 */
using System;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.EditorTools
{
    [Serializable]
    public class GameTesterRitualCommands
    {
        /// <summary>
        /// Reports None whenever no GameManager instance exists, so the panel can read it outside a
        /// session.
        /// </summary>
        public GameStateManager.GameState ActualGameState =>
        GameManager.HasInstance ? GameManager.Instance.GameStateManager.CurrentGameState.Value : GameStateManager.GameState.None;

        [SerializeField] private int _ritualNumber;
        [SerializeField] private Gods _god;
        [SerializeField] private RitualConfiguration _ritualConfiguration;

        private void ChangeGameState(GameStateManager.GameState state)
        {
            TaskScheduler.ScheduleNetworkUpdate(() =>
            {
                Debug.LogWarning($"GameTester - Changing gamestate to: {state}");
                GameManager.Instance.GameStateManager.UpdateGameState(state);
            });
        }

        public void StartRitual()
        {
            GameManager.Ritual.DebugStartRitual(_ritualNumber, _god, _ritualConfiguration);
        }
        
        public void GenerateRitualSelection(int ritualNumber)
        {
            GameManager.Ritual.GenerateRitualSelection(ritualNumber);
        }

        public void GrantReward(RitualRewardConfiguration rewardConfig, RewardType rewardType, Gods god)
        {
            TaskScheduler.ScheduleNetworkUpdate(() =>
            {
                // The reward position is read from the scene object named RewardSpawnPoint when
                // the queued task runs, not when GrantReward is called.
                new GrantRewardEvent
                {
                    God = god,
                    Reward = rewardConfig,
                    RewardType = rewardType,
                    Position = GameObject.Find("RewardSpawnPoint").transform.position,
                }.Publish();
            });
        }

        public void RegisterRitualCompleted(RitualConfiguration ritualConfiguration, Gods god)
        {
            TaskScheduler.ScheduleNetworkUpdate(() =>
            {
                GameManager.Ritual.CompleteRitual(ritualConfiguration, god);
            });
        }

        public void LaunchGodEvent(Gods god, GodEventConfiguration godEventConfig)
        {
            TaskScheduler.ScheduleNetworkUpdate(() =>
            {
                // A failed launch is only logged; the null-conditional keeps the log message valid
                // when no configuration is given.
                if (!GameManager.God.GodEvents.TryLaunchGodEvent(god, godEventConfig))
                {
                    Debug.LogWarning($"Was unable to launch god event: {god} - {godEventConfig?.name}");
                }
            });
        }

        public void TransitionGodEvent(Gods god, RuntimeGodEventState eventState)
        {
            TaskScheduler.ScheduleNetworkUpdate(() =>
            {
                GameManager.God.GodEvents.TransitionGodEvent(god, eventState);
            });
        }
    }
}
