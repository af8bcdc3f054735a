using System.IO;
using System.Text;
using System.Xml;
using TFlex.Model;

namespace WELBETOR.Plugins.Intergration
{
    static class FileUtils
    {
        /// <summary>
        /// Reads the whole file line by line into one string before parsing; line endings are
        /// normalised to the platform newline.
        /// </summary>
        public static XmlDocument OpenXml(string xmlFile)
        {
            var sb = new StringBuilder();
            using (var sr = new StreamReader(File.OpenRead(xmlFile)))
            {
                while (!sr.EndOfStream)
                {
                    sb.AppendLine(sr.ReadLine());
                }

                sr.Close();
                var xmlDocument = new XmlDocument();
                var xml = sb.ToString();
                // Throws on malformed XML; the file is already read by then.
                xmlDocument.LoadXml(xml);
                return xmlDocument;
            }
        }
    }
}
