namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    /// <summary>
    /// Интерфейс для связи объекта и картинки
    /// </summary>
    public interface IImageNodeLink
    {
        /// <summary>
        /// Node id that nodeIds in the visibility and selection calls are matched against.
        /// </summary>
        uint NodeId { get; }

        string GetImagePath();

        string GetNodeType();
    }
}
