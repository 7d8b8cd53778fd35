/*
 * Runs trailer commands set up in the inspector by ID: ExecuteCommand or the inspector stores an
 * ID, then the next Update finds the matching command, schedules its event for the network update
 * and resets the ID to -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Trailer
{
	public class TrailerCommandHandler : MonoBehaviour
	{
		[SerializeField] private List<TrailerCommand> _commands = new List<TrailerCommand>();

		[Tooltip("Leave on -1 to not execute at start.")]
		public int CommandId = -1;

		private void Update()
		{
			if (CommandId >= 0)
			{
				// With duplicate IDs, only the first listed entry runs.
				var command = _commands.FirstOrDefault(c => c.CommandId == CommandId);
				if (command != null)
				{
					Debug.Log($"{name} - executing trailer command: {CommandId}");
					TaskScheduler.ScheduleNetworkUpdate(command.Execute);
				}
				else
				{
					Debug.LogError($"{name} - trailer command not found: {CommandId}");
				}

				// The ID is reset even when it is unknown, so a bad ID is logged only once.
				CommandId = -1;
			}
		}

		public void ExecuteCommand(int commandId)
		{
			CommandId = commandId;
		}

		[Serializable]
		public class TrailerCommand
		{
			[Multiline(2)] public string DeveloperDescription;

			[Min(0)] public int CommandId;
			public UnityEvent OnExecute;

			public void Execute()
			{
				OnExecute?.Invoke();
			}
		}
	}
}
