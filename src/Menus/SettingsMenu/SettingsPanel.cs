/*
 * Settings panel that opens and closes its tab manager along with itself, each time after the base
 * panel handling has run.
 */
using Bralezo.Scripts.Menus.Panels;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts.Menus.SettingsMenu
{
    [RequireComponent(typeof(UiPanelTabManager))]
    public class SettingsPanel : BaseUIPanel
    {
        private UiPanelTabManager _tabManager;

        protected override void Awake()
        {
            base.Awake();

            // Fetched in Awake so the tab manager is there before any open or close.
            _tabManager = GetComponent<UiPanelTabManager>();
        }

        protected override void WasOpened(bool isSilent)
        {
            base.WasOpened(isSilent);

            _tabManager.Open();
        }

        protected override void WasClosed(bool isSilent)
        {
            base.WasClosed(isSilent);

            _tabManager.Close();
        }
    }
}
