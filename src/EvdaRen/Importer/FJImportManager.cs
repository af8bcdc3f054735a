using System.IO.Compression;
using System.Linq;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Importer
{
    /// <summary>
    /// Turns a picked file (drawing, XML or zip) into import parameters, or null when it can't be
    /// imported.
    /// </summary>
    public static class FJImportManager
    {
        /// <summary>
        /// Проверять файл при выборе его в диалоговом окне, в случае правильного, возвращать параметры для дальнейшего импорта
        /// </summary>
        /// <param name="selectedFiles"></param>
        /// <returns></returns>
        public static FJImportParameters ValidateFileAndCreateParameters(string selectedFiles)
        {
            FJImportParameters parameters;
            // все равно, убдет иниицализация, но валидность важно, потому что нам нужно понять, что делать, если что-то не так
            if (DetectImportParameters(selectedFiles, out parameters))
            {
                return parameters;
            }

            // Null tells the caller the selection is not importable; the parameters from the
            // failed detection are disposed, which deletes a folder extracted from an archive.
            parameters?.Dispose();
            return null;
        }

        /// <summary>
        /// Подготовка архива, с извлечением данных, чтобы в итоге получить данные для импорта
        /// </summary>
        /// <param name="archive"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        /// <exception cref="DiagnosticMessageException"></exception>
        private static bool PrepareZipArchive(string archive, out FJImportParameters parameters)
        {
            // в данный момент, самый OK способ - извлечь куда-то и запустить такую же простую функцию определения
            string root = System.IO.Path.GetTempPath();
            {
                // The archive stream stays open until the method returns, which is after the
                // nested detection call.
                using var stream = System.IO.File.OpenRead(archive);
                using var za = new ZipArchive(stream);
                // извлекаем файлы во временной директории
                string elementsFolder = System.IO.Path.Combine(root, System.Guid.NewGuid().ToString());
                // A new GUID folder under the temp path for each import, so importing the same
                // archive twice never collides.
                za.ExtractToDirectory(elementsFolder);
                System.IO.DirectoryInfo extractedFolder = new System.IO.DirectoryInfo(elementsFolder);
                // проходим по вложенным папкам, пока не будут служить разрывом
                while (extractedFolder.GetFiles().Length == 0 && extractedFolder.GetDirectories().Length == 1)
                {
                    // Descends through wrapper folders that have no files and exactly one
                    // subfolder, e.g. guid/export/data when the files sit in data. It stops at the
                    // first folder that has a file or more than one subfolder.
                    extractedFolder = extractedFolder.GetDirectories()[0];
                }

                // выбираем dwg
                System.IO.FileInfo[] dwgCandidates = extractedFolder.GetFiles("*.dwg");
                // No drawing and several drawings both abort with a message to the user instead of
                // guessing.
                if (dwgCandidates.Length != 1)
                {
                    System.IO.Directory.Delete(elementsFolder, true);
                    throw new DiagnosticMessageException("In dem gewählten Archiv ist keine bzw. mehrere DWG Dateien! Stellen Sie sicher, dass genau eine DWG Datei im Archiv vorhanden ist, oder wählen Sie beim Import direkt die gewünschte DWG Datei aus!");
                }

                // Detection runs again on the extracted drawing. temporary=true makes disposing
                // the result delete the folder it points at.
                return DetectImportParameters(dwgCandidates[0].FullName, out parameters, true);
            }
        }

        /// <summary>
        /// Совмещенная попытка разобраться куда и что из программы надо создавать
        /// </summary>
        /// <param name="file"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static bool DetectImportParameters(string file, out FJImportParameters parameters, bool temporary = false)
        {
            string path = "";
            string dwg = "";
            string xml = "";

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(file);
            // The extension is lowercased and checked with EndsWith, so ".ZIP" matches too. Zip is
            // handled first because it has no folder of its own to search.
            if (fileInfo.Extension.ToLower().EndsWith("zip"))
            {
                return PrepareZipArchive(file, out parameters);
            }
            // в любом случае, определяем путь, потому что он нам необходим
            System.IO.DirectoryInfo directoryInfo = fileInfo.Directory;
            // path is set for any non-zip file, even one of another type. dwg and xml then stay
            // empty and IsValid fails.
            path = directoryInfo.FullName;

           
            if (fileInfo.Extension.ToLower().EndsWith("dwg"))
            {
                // раз дали DWG, ну, почему бы в одной с этой папке не искать XML?
                // но, берем первый попавшийся (вдруг их там много?)
                dwg = file;
                System.IO.FileInfo[] possibleXmls = directoryInfo.GetFiles("*.xml");
                // A single XML in the folder is taken whatever its name.
                if (possibleXmls.Length == 1)
                {
                    xml = possibleXmls[0].FullName;
                }
                else
                {
                    // The file name without its extension, e.g. "scan.dwg" gives "scan", which
                    // matches "scan.xml" or "scan_data.xml". The first match in directory order
                    // wins, and no match gives an empty string.
                    string dwgNamePattern = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
                    // если больше, тогда берем по шаблону, потому что предполагается, что будет именно таким
                    // если будет не так - фиг с ним, значит просто ничего не найдется
                    xml = possibleXmls.FirstOrDefault(x => x.Name.StartsWith(dwgNamePattern))?.FullName ?? "";
                }
            }
            else if (fileInfo.Extension.ToLower().EndsWith("xml"))
            {
                // в обратном случае, берем xml, и пытаемся найти dwg, там данные одинаковые
                xml = file;
                System.IO.FileInfo[] possibleDwgs = directoryInfo.GetFiles("*.dwg");
                if (possibleDwgs.Length == 1)
                {
                    dwg = possibleDwgs[0].FullName;
                }
                else
                {
                    // Same prefix rule as for the drawing, with the XML's name as the pattern.
                    string xmlNamePattern = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
                    // если больше, тогда берем по шаблону, потому что предполагается, что будет именно таким
                    // если будет не так - фиг с ним, значит просто ничего не найдется
                    dwg = possibleDwgs.FirstOrDefault(x => x.Name.StartsWith(xmlNamePattern))?.FullName ?? "";
                }
            }

            // встроенный вариант, ибо мы тянемь весь путь, где лежат файлы, а не их одельно
            parameters = new FJImportParameters(path, dwg, xml, true, temporary);

            // The parameters are returned through out even when invalid. Valid means folder,
            // drawing and XML are all non-blank.
            return parameters.IsValid();
        }
    }
}
