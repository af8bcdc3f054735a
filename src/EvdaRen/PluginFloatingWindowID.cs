namespace WELBETOR.Plugins.Intergration.EvdaRen
{
    /// <summary>
    /// Ids of the two side panels: the image list and the preview.
    /// </summary>
    internal enum PluginFloatingWindowID
    {
        FJWindow = 1,
        FJPreviewWindow = 2
    }
}
