namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    /// <summary>
    /// Keys shared by the imported objects.
    /// </summary>
    public static class FJImportedObject
    {
        /// <summary>
        /// Int attribute set to 1 on documents and fragments that come from an import.
        /// </summary>
        public const string FRAGMENT_ATTRIBUTE_KEY = "fj-fragment";
    }
}
