namespace WELBETOR.Plugins.Intergration.EvdaRen.Importer
{
    /// <summary>
    /// Параметры для импорта данных из файла
    /// </summary>
    public class FJImportParameters : System.IDisposable
    {
        /// <summary>
        /// Папка, где располагается импортируемый файл
        /// </summary>
        public string Folder { get; private set; }

        /// <summary>
        /// DWG файл
        /// </summary>
        public string DWGFile { get; private set; }

        /// <summary>
        /// XML файл
        /// </summary>
        public string XMLFile { get; private set; }

        /// <summary>
        /// Встроенный или вложенный файл
        /// </summary>
        public bool Embedded { get; private set; }

        /// <summary>
        /// True for folders extracted from an archive. Only then does Dispose delete Folder.
        /// </summary>
        public bool IsTemporary { get; private set; }

        /// <summary>
        /// Достаточно ли параметров для импорта файла
        /// </summary>
        /// <returns></returns>
        public bool IsValid() => !string.IsNullOrWhiteSpace(Folder) && !string.IsNullOrWhiteSpace(DWGFile) && !string.IsNullOrWhiteSpace(XMLFile);
        
        /// <summary>
        /// Да, придется делать тупое создание конструктора
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="dwg"></param>
        /// <param name="xml"></param>
        /// <param name="embedded"></param>
        public FJImportParameters(string folder, string dwg, string xml, bool embedded, bool temporary)
        {
            Folder = folder;
            DWGFile = dwg;
            XMLFile = xml;
            Embedded = embedded;
            IsTemporary = temporary;
        }

        public void Dispose()
        {
            // Deletes Folder recursively with all its contents, and only for temporary imports.
            // Clearing Folder and the flag makes a second call do nothing.
            if (!string.IsNullOrWhiteSpace(Folder) && IsTemporary)
            {
                System.IO.Directory.Delete(Folder, true);
                Folder = null;
                IsTemporary = false;
            }
        }

        /// <summary>
        /// If the object was never disposed, the finalizer runs the same deletion. An exception on
        /// the finalizer thread would end the process, so a folder that cannot be deleted is left.
        /// </summary>
        ~FJImportParameters()
        {
            try
            {
                Dispose();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
