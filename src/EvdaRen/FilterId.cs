namespace WELBETOR.Plugins.Intergration.EvdaRen
{
    /// <summary>
    /// Ids of the filters the plugin adds to the host import dialog.
    /// </summary>
    internal enum FilterId
    {
        ImportAll = 1
    }
}
