/*
 * Manages a set of tabs, each pairing a toggle with a panel, so that while the manager is open the
 * current tab's panel is open with its toggle locked on, and the other panels are closed. Open
 * subscribes to every toggle's ToggledOn event and shows the current or default tab. Close
 * unsubscribes and closes the current panel. Toggle clicks, NavigateLeft and NavigateRight all end
 * in the index overload of SetCurrentTab, which refreshes the panels only while the manager is
 * open.
 */
using System;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts.Menus.Panels
{
    public class UiPanelTabManager : MonoBehaviour
    {
        /// <summary>
        /// When false, reopening keeps whichever tab was last selected.
        /// </summary>
        [SerializeField] private bool _resetToDefaultTabOnOpen = true;
        [SerializeField] private UIPanelTabData[] _tabs;
        [SerializeField] private int _defaultTabIndex;

        public event Action Opened;
        public event Action Closed;

        private UIPanelTabData CurrentTab => _tabs[_currentTabIndex];
        private int _currentTabIndex = 0;
        private bool _isOpen;

        private void Awake()
        {
            // _currentTabIndex starts at 0, so a default of 0 returns early. The manager is not
            // open yet, so only the index changes here.
            SetCurrentTab(_defaultTabIndex);
        }

        private void SetCurrentTab(ToggleableElement panelToggle)
        {
            // We want to loop through with a for loop, instead of IndexOf, as we reassign the tabs whenever the
            // player selects a tab, before checking the index number of the tab, meaning it would just be the same tab
            for (int i = 0; i < _tabs.Length; i++)
            {
                if (_tabs[i].PanelToggle != panelToggle)
                    continue;

                SetCurrentTab(i);
                return;
            }
        }

        private void SetCurrentTab(UIPanelTabData tabData)
        {
            // A tab not found in the array gives -1, which is clamped to tab 0 below.
            int tabIndex = Array.IndexOf(_tabs, tabData);
            SetCurrentTab(tabIndex);
        }

        private void SetCurrentTab(int tabIndex)
        {
            // The early return comes before clamping, so an index is clamped only when it differs
            // from the current one. With 3 tabs, index 5 becomes 2.
            if (tabIndex == _currentTabIndex)
                return;

            tabIndex = Mathf.Clamp(tabIndex, 0, _tabs.Length - 1);
            _currentTabIndex = tabIndex;
            OpenCorrectTab();
        }

        private void OpenCorrectTab()
        {
            if (_isOpen == false)
                return;

            for (int i = 0; i < _tabs.Length; i++)
            {
                var tabData = _tabs[i];
                bool isCurrent = i == _currentTabIndex;

                // CanBeToggled is set to true before SetToggle, so a toggle that was locked as the
                // current tab can be switched off.
                tabData.PanelToggle.CanBeToggled = true;
                tabData.PanelToggle.SetToggle(isCurrent);
                if (isCurrent)
                {
                    tabData.Panel.Open();
                    // Locking the current toggle stops the player from untoggling the active tab.
                    tabData.PanelToggle.CanBeToggled = false;
                }
                else
                {
                    tabData.Panel.Close();
                    tabData.PanelToggle.CanBeToggled = true;
                }
            }
        }

        public void Open()
        {
            if (_isOpen)
                return;

            _isOpen = true;

            foreach (var tab in _tabs)
            {
                tab.PanelToggle.ToggledOn += PanelToggle_ToggledOn;
            }

            if (_resetToDefaultTabOnOpen)
            {
                // If the default differs from the current index, this already refreshes the
                // panels, because _isOpen is set. The explicit call below covers the case where
                // the index did not change.
                SetCurrentTab(_defaultTabIndex);
            }

            OpenCorrectTab();
            Opened?.Invoke();
        }

        public void Close()
        {
            if (_isOpen == false)
                return;

            _isOpen = false;

            foreach (var tab in _tabs)
            {
                if (tab == null)
                    continue;

                tab.PanelToggle.ToggledOn -= PanelToggle_ToggledOn;
            }

            CurrentTab.Panel?.Close();
            Closed?.Invoke();
        }

        private void OnDestroy()
        {
            // Close returns early when the manager was never opened, so destroying a closed
            // manager does nothing.
            Close();
        }

        private void PanelToggle_ToggledOn(object sender, EventArgs e)
        {
            // A sender that is not a ToggleableElement, or not one of the tabs' toggles, matches
            // no entry and leaves the tab unchanged.
            SetCurrentTab(sender as ToggleableElement);
        }

        internal void NavigateLeft()
        {
            int newIndex = _currentTabIndex - 1;
            // Wraps around: with 3 tabs, moving left from 0 goes to 2.
            if (newIndex < 0)
            {
                newIndex = _tabs.Length - 1;
            }
            SetCurrentTab(newIndex);
            // If clicking the new toggle raises ToggledOn, the handler resolves to the same index
            // and returns early.
            CurrentTab.PanelToggle.ClickableElement.Click(false, false);
        }

        internal void NavigateRight()
        {
            int newIndex = _currentTabIndex + 1;
            // Moving right from the last tab wraps back to 0.
            if (newIndex >= _tabs.Length)
            {
                newIndex = 0;
            }
            SetCurrentTab(newIndex);
            CurrentTab.PanelToggle.ClickableElement.Click(false, false);
        }
    }
}
