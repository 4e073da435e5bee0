using System.Windows;
using System.Windows.Controls;

namespace belreren.Classes
{
    /// <summary>
    /// Stores customizations for pages.
    /// </summary>
    public class PageCustomization
    {
        #region Properties
        /// <summary>
        /// Title shown by the host window for the current page; may be null.
        /// </summary>
        public string MainTitle { get; set; }

        /// <summary>
        /// Gets or sets the search button event handler.
        /// </summary>
        public TextChangedEventHandler SearchBarEvent { get; set; }

        /// <summary>
        /// Gets or sets the header buttons of the host window.
        /// </summary>
        public UIElement Buttons { get; set; }
        #endregion
    }
}
