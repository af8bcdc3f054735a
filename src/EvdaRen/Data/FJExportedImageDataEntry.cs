using TFlex.Model.Model3D.Geometry;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    /// <summary>
    /// One image record from the export: its type, its 3D position and its file path.
    /// </summary>
    public struct FJExportedImageDataEntry
    {
        public string Type { get; set; }

        public BasePoint3D Coordinates { get; set; }

        public string Path { get; set; }
    }
}
