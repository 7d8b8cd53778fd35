/*
 * Keeps a stack of the panels in _allPanels so that only the top one is open. Opening a panel
 * pushes it and closes the previous top, and closing the top pops it and reopens the one beneath.
 * OpenPanelStack starts by opening _startPanel, ClosePanelStack closes tops until the stack is
 * empty, and PanelStackEmpty fires whenever a close leaves the stack empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GodspearP.UIElements;

namespace Bralezo.Scripts.Menus.Panels
{
    public class UiPanelStackManager : MonoBehaviour
    {
        [SerializeField]
        private bool _autoOpenStartPanel = true;
        
        [SerializeField]
        private BaseUIPanel _startPanel;

        [SerializeField]
        private BaseUIPanel[] _allPanels;
        
        private readonly Stack<BaseUIPanel> _panelStack = new Stack<BaseUIPanel>();
        
        public event Action PanelStackEmpty;

        private void Awake()
        {
            foreach (BaseUIPanel panel in _allPanels)
            {
                panel.Opened += Panel_Opened;
                panel.Closed += Panel_Closed;
            }
        }

        private void OnDestroy()
        {
            foreach (BaseUIPanel panel in _allPanels)
            {
                panel.Opened -= Panel_Opened;
                panel.Closed -= Panel_Closed;
            }
        }

        private void Start()
        {
            if (_autoOpenStartPanel)
            {
                OpenPanelStack(true);
            }
        }

        public void OpenPanelStack(bool isSilent = false)
        {
            if (_startPanel == null)
            {
                Debug.LogError($"UiPanelStackManager: Start panel is not assigned in {gameObject.name}.");
                return;
            }
            _startPanel.Open(isSilent);
        }

        public void ClosePanelStack(bool isSilent = false)
        {
            while (_panelStack.Count > 0)
            {
                // Each Close must raise Closed synchronously so Panel_Closed pops the top;
                // otherwise the loop would not end.
                _panelStack.Peek().Close(isSilent);
            }
        }

        private void Panel_Opened(object sender, EventArgs e)
        {
            if (sender is not BaseUIPanel panel) return;
            
            BaseUIPanel currentPanel = _panelStack.Count == 0 ? null : _panelStack.Peek();
            
            if (currentPanel == panel) return;
            
            // Pushing before closing the old top matters: with [A], opening B gives [A,B], then
            // A's Closed finds B on top, so A stays in the stack and B.Open is called again, which
            // returns early because B is already on top.
            _panelStack.Push(panel);
            currentPanel?.Close();
        }

        private void Panel_Closed(object sender, EventArgs e)
        {
            if (sender is not BaseUIPanel panel) return;

            if (_panelStack.Count != 0 && _panelStack.Peek() == panel)
            {
                _panelStack.Pop();
            }
            
            if (_panelStack.Count != 0)
            {
                _panelStack.Peek().Open();
            }
            else
            {
                // Also reached at the end of ClosePanelStack, once the last panel is popped.
                PanelStackEmpty?.Invoke();
            }
        }
    }
}
