/*
 * Contract for reading an export XML file into FJExportedData.
 */
using WELBETOR.Plugins.Intergration.EvdaRen.Data;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Xml
{
    public interface IFJXmlReader
    {
        FJExportedData ReadFJImageExport(string xmlFile);
    }
}
