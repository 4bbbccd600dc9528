namespace Belviro
{
    /// <summary>
    /// Parameter class containing the text and button flags that will be applied to a fatal error popup.
    /// </summary>
    public class FatalErrorParameters
    {
        /// <summary>
        /// Gets or sets the error message text that will be localized and shown to the player.
        /// </summary>
        public string LocalisedErrorMessage;

        /// <summary>
        /// Gets or sets a value indicating whether to show the 'Delete Saved Game' button.
        /// </summary>
        public bool ShowDeleteSaveGameButton;

        /// <summary>
        /// Gets or sets a value indicating whether to show the 'Support' button.
        /// </summary>
        public bool ShowSupportButton;

        /// <summary>
        /// Gets or sets a value indicating whether to show the 'Website' button.
        /// </summary>
        public bool ShowWebsiteButton;

        /// <summary>
        /// Gets or sets a value indicating whether to show the 'Link to Store' button.
        /// </summary>
        public bool ShowStoreLinkButton;
    }

    // End of FatalErrorParameters.cs
}
