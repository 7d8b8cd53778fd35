/*
 * Lets left and right input actions switch tabs on the UiPanelTabManager of the same object, only
 * while that manager is open and only when the selected UI object is one of this object's child
 * Selectables. Opening the manager subscribes to and enables both actions, closing it reverses
 * that, and OnDestroy repeats the close step as final cleanup.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Bralezo.Scripts.Menus.Panels
{
    [RequireComponent(typeof(UiPanelTabManager))]
    public class TabLeftRightNavigation : MonoBehaviour
    {
        [SerializeField]
        private InputActionReference _leftInputAction;
        
        [SerializeField]
        private InputActionReference _rightInputAction;
        
        private UiPanelTabManager _tabManager;
        
        private GameObject[] _tabSelectables;
        
        private void Awake()
        {
            _tabManager = GetComponent<UiPanelTabManager>();
            // Collected once in Awake, including inactive children, so tabs hidden at start still
            // count; selectables added later are not included.
            _tabSelectables = GetComponentsInChildren<Selectable>(true).Select(x => x.gameObject).ToArray();
            _tabManager.Opened += TabManager_Opened;
            _tabManager.Closed += TabManager_Closed;
        }

        private void OnDestroy()
        {
            _tabManager.Opened -= TabManager_Opened;
            _tabManager.Closed -= TabManager_Closed;
            // Called directly so the actions are released even if the manager is destroyed while
            // open; removing a handler that was never added does nothing.
            TabManager_Closed();
        }

        private void TabManager_Opened()
        {
            _leftInputAction.action.performed += LeftInputAction_Performed;
            _rightInputAction.action.performed += RightInputAction_Performed;
            _rightInputAction.action.Enable();
            _leftInputAction.action.Enable();
        }

        private void TabManager_Closed()
        {
            _leftInputAction.action.performed -= LeftInputAction_Performed;
            _rightInputAction.action.performed -= RightInputAction_Performed;
            _leftInputAction.action.Disable();
            _rightInputAction.action.Disable();
        }

        private void LeftInputAction_Performed(InputAction.CallbackContext context)
        {
            var selectedGameObject = EventSystem.current.currentSelectedGameObject;
            // A null selection or one outside the collected selectables leaves the tab unchanged.
            if (_tabSelectables.Contains(selectedGameObject))
                _tabManager.NavigateLeft();
        }
        
        private void RightInputAction_Performed(InputAction.CallbackContext context)
        {
            var selectedGameObject = EventSystem.current.currentSelectedGameObject;
            if (_tabSelectables.Contains(selectedGameObject))
                _tabManager.NavigateRight();
        }
    }
}
