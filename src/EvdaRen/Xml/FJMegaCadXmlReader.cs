/*
 * Turns an EvdaRen XML export into FJExportedData. The root's direct VERSION, INSUNITS and NAME
 * children become strings, empty when absent, and every FOTO under FOTOS becomes an entry with
 * type, file name and a 3D point. Without a root element or a FOTOS child the result is null. A
 * single FOTO lacking a parseable coordinate aborts the whole read with an
 * InvalidOperationException.
 */
using System;
using WELBETOR.Plugins.Intergration.EvdaRen.Data;
using System.Collections.Generic;
using System.Xml;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Xml
{
    internal class FJMegaCadXmlReader : IFJXmlReader
    {
        public FJExportedData ReadFJImageExport(string xmlFile)
        {
            FJExportedData exportedData = null;
            
            XmlNode parentNode = FileUtils.OpenXml(xmlFile).DocumentElement;
            if (parentNode != null)
            {
                string version = this.ReadXmlEntry(parentNode, "VERSION");
                string insunits = this.ReadXmlEntry(parentNode, "INSUNITS");
                string name = this.ReadXmlEntry(parentNode, "NAME");

                XmlNode imagenodeRoot = parentNode.SelectSingleNode("FOTOS");
                if (imagenodeRoot != null)
                {
                    IEnumerable<FJExportedImageDataEntry> images = this.ReadImageEntries(imagenodeRoot);
                    exportedData = new FJExportedData(name, insunits, version, images);
                }
            }
            return exportedData;
        }

        internal string ReadXmlEntry(XmlNode node, string nodeName)
        {
            // Only direct children are searched, since the XPath is the bare element name.
            return node.SelectSingleNode(nodeName)?.InnerText ?? "";
        }

        internal string ReadStringAttribute(XmlNode node, string attributeName)
        {
            return node.Attributes[attributeName]?.Value ?? "";
        }

        internal double? ReadDoubleAttribute(XmlNode node, string attributeName)
        {
            // Commas become dots before an invariant-culture parse, so 1,5 and 1.5 both give 1.5,
            // while 1.234,5 turns into 1.234.5 and yields null.
            string valString = node.Attributes[attributeName]?.Value ?? "";
            if (!string.IsNullOrWhiteSpace(attributeName) &&
                double.TryParse(valString.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double val)
                )
            {
                return val;
            }
            return null;
        }

        internal IEnumerable<FJExportedImageDataEntry> ReadImageEntries(XmlNode imagesRootNode)
        {
            List<FJExportedImageDataEntry> result = new List<FJExportedImageDataEntry>();

            // Entries keep document order; an empty FOTOS element gives an empty list, not null.
            foreach (XmlNode imageEntryNode in imagesRootNode.SelectNodes("FOTO"))
            {
                result.Add(ReadImageEntry(imageEntryNode));
            }

            return result;
        }

        internal FJExportedImageDataEntry ReadImageEntry(XmlNode imageEntryNode)
        {
            FJExportedImageDataEntry entry = new FJExportedImageDataEntry();

            string type = ReadStringAttribute(imageEntryNode, "TYPE");
            string filename = ReadStringAttribute(imageEntryNode, "FILENAME");
            double? x = ReadDoubleAttribute(imageEntryNode, "POSITIONX");
            double? y = ReadDoubleAttribute(imageEntryNode, "POSITIONY");
            double? z = ReadDoubleAttribute(imageEntryNode, "POSITIONZ");

            // Type and file name may be empty, but all three coordinates must parse.
            if (x == null || y == null || z == null)
            {
                throw new InvalidOperationException("Could not parse EvdaRen exported xml file");
            }

            entry.Path = filename;
            entry.Type = type;
            entry.Coordinates = new TFlex.Model.Model3D.Geometry.Point3D(x.Value, y.Value, z.Value);

            return entry;
        }
    }
}
