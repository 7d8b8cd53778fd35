/*
 * Defines one way of using a held item, chosen and driven by the use ability. Default bodies mean
 * an implementation only has to supply the id, the three state flags and StartUse. Get resolves an
 * action from its networked behaviour id and returns null when the id is not found or the
 * behaviour is not an action.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage
{
	public interface IItemUseAction
	{
		NetworkBehaviourId NetworkBehaviourId { get; }
		int UseOrder => 0;
		bool IsPossible { get; }
		bool IsStoppable { get; }
		bool IsBusy { get; }
		
		void StartUse(ActorController actor);
		void StopUse() { }
		void StartUseRender(ActorController actor) { }
		void StopUseRender() { }
		
		void UpdateUseStatus(ActorController actor) { }
		void UpdateActionContextInfo(PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
		{
			primary.DisplayStyle = PlayerActionContextInfoStyle.Hidden;
			secondary.DisplayStyle = PlayerActionContextInfoStyle.Hidden;
		}
		
		public static IItemUseAction Get(NetworkRunner runner, NetworkBehaviourId behaviourId)
		{
			if (runner.TryFindBehaviour(behaviourId, out NetworkBehaviour behaviour))
				return behaviour as IItemUseAction;
			return null;
		}
	}
}
