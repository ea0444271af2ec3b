namespace SQLBeauty.App.Settings
{
    /// <summary>
    /// Determines what encoding is used when a new file is created in the app.
    /// </summary>
    public enum DefaultEncodingKind
    {
        /// <summary>
        /// Value 0, so an unset DefaultEncodingKind means this.
        /// </summary>
        Utf8NoBom,
        Utf8WithBom,
        ShiftJis,
        EucJp,
    }

    /// <summary>
    /// Controls how files are opened when the user drags them onto the editor.
    /// </summary>
    public enum FileDropMode
    {
        /// <summary>
        /// Value 0, so an unset drop mode means Replace.
        /// </summary>
        Replace,
        Append,
    }
}
