using System.IO;
using System.Text;
using System.Xml;
using TFlex.Model;

namespace WELBETOR.Plugins.Intergration
{
    static class FileUtils
    {
        /// <summary>
        /// Parses the file with the encoding that its XML declaration or byte order mark names.
        /// </summary>
        public static XmlDocument OpenXml(string xmlFile)
        {
            using (var stream = File.OpenRead(xmlFile))
            {
                var xmlDocument = new XmlDocument();
                // Throws on malformed XML.
                xmlDocument.Load(stream);
                return xmlDocument;
            }
        }
    }
}
