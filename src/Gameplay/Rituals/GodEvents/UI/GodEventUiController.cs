/*
 * On each LateUpdate, which runs after every Update in that frame, shows one control per active
 * god event inside the control list's update scope.
 */
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.UI
{
	public class GodEventUiController : MonoBehaviour
	{
		[SerializeField] private GodEventControl _controlTemplate;

		private ControlList<GodEventControl> _controlList;

		private void Awake()
		{
			_controlList = new ControlList<GodEventControl>(_controlTemplate);
		}

		private void LateUpdate()
		{
			using (_controlList.UpdateScope)
			{
				foreach (var godEvent in GameManager.God.GodEvents.ActiveGodEvents)
				{
					_controlList.Get().Show(godEvent);
				}
			}
		}
	}
}
