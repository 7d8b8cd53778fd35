/*
 * Feeds pointer moves to the emote wheel as a point local to the slice spawn parent. It sends zero
 * when the point can't be mapped or lies within the ignore radius.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Bralezo.Scripts.Menus.EmoteMenu
{
	[RequireComponent(typeof(EmoteMenuPanel))]
	public class EmoteWheelMouseControls : MonoBehaviour, IPointerMoveHandler
	{
		[SerializeField, Min(0)]
		private float _ignoreRadius = 100;

		private EmoteMenuPanel _emoteMenu;
		private RectTransform _inputRectTransform;

		private void Awake()
		{
			_emoteMenu = GetComponent<EmoteMenuPanel>();
			_inputRectTransform = _emoteMenu.EmoteSliceSpawnParent;
		}

		public void OnPointerMove(PointerEventData eventData)
		{
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_inputRectTransform, eventData.position,
				    eventData.enterEventCamera, out var inputVector))
			{
				_emoteMenu.SetInputVector(Vector2.zero);
				return;
			}

			// The radius is in the rect's local units, 100 by default, and is compared squared.
			if (inputVector.sqrMagnitude <= _ignoreRadius * _ignoreRadius)
			{
				inputVector = Vector2.zero;
			}

			_emoteMenu.SetInputVector(inputVector);
		}
	}
}
