/*
 * Picks an XML reader for an export: EvdaRen maps to FJMegaCadXmlReader, None triggers detection
 * from the file's content, and any other value returns null. The recursion runs at most once,
 * because detection only yields EvdaRen or None.
 */
using System;
using System.Xml;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Xml
{
    public static class FJXmlReaderFactory
    {
        public static IFJXmlReader CreateReader(FJTargetType targetType, string xmlFilePath)
        {
            if(targetType == FJTargetType.EvdaRen)
            {
                return new FJMegaCadXmlReader();
            }
            else if (targetType == FJTargetType.None)
            {
                targetType = TryOpenXmlAndDetectTargetType(xmlFilePath);
                if (targetType != FJTargetType.None)
                {
                    return CreateReader(targetType, xmlFilePath);
                }
            }

            return null;
        }

        /// <summary>
        /// Requires VERSION, INSUNITS, NAME and FOTOS anywhere below the root, whereas the reader
        /// looks only at direct children. Any exception while opening or querying yields None.
        /// </summary>
        internal static FJTargetType TryOpenXmlAndDetectTargetType(string xmlFilePath)
        {
            FJTargetType result = FJTargetType.None;

            try
            {
                var xml = FileUtils.OpenXml(xmlFilePath);
                if (xml != null)
                {
                    var rootNode = xml.DocumentElement;
                    if(rootNode != null)
                    {
                        bool has_version = rootNode.SelectSingleNode(".//VERSION") != null;
                        bool has_insunits = rootNode.SelectSingleNode(".//INSUNITS") != null;
                        bool has_name = rootNode.SelectSingleNode(".//NAME") != null;
                        bool has_fotos = rootNode.SelectSingleNode(".//FOTOS") != null;

                        if(has_version && has_insunits && has_name && has_fotos)
                        {
                            result = FJTargetType.EvdaRen;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
