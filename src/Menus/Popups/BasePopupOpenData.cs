namespace Bralezo.Scripts.Menus.Popups
{
    /// <summary>
    ///     base class for holding data about a popups open data.
    /// </summary>
    public class BasePopupOpenData
    {
        /// <summary>
        /// Duration is a plain property on the open data.
        /// </summary>
        public float Duration { get; set; }
    }
}
