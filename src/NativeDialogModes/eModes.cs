namespace NativeDialogModes
{
    /// <summary>
    /// Defines the types of modes that the NativePostToFacebook method can use.
    /// </summary>
    public enum eModes
    {
        /// <summary>
        /// Explicit numbers stay fixed even if the members are reordered.
        /// </summary>
        WEBVIEW_DIALOG_MODE = 0,
        FAST_APP_SWITCH_SHARE_DIALOG = 1, 
    }
}
