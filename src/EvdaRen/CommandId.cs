namespace WELBETOR.Plugins.Intergration.EvdaRen
{
    /// <summary>
    /// Ids of the commands the plugin registers with the host.
    /// </summary>
    internal enum CommandId
    {
        ImporFromExternal = 1
    }
}
