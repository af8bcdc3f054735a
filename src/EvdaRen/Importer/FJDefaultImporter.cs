/*
 * Imports a DWG file and an XML file into a target document and wraps the outcome in an
 * FJImportResult. Import checks the parameters, takes a snapshot of the document's current objects
 * in an FJImportContext, runs the 3D import, applies the changes and then reads the XML into that
 * context. The snapshot is taken before the DWG import, so only the objects that import creates
 * are reported as added. A failed step returns an error result with a message and does not throw.
 */
namespace WELBETOR.Plugins.Intergration.EvdaRen.Importer
{
  using TFlex;
  using TFlex.Model;
  using System;
  using System.IO;
  using WELBETOR.Plugins.Intergration.EvdaRen.Data;
  using WELBETOR.Plugins.Intergration.EvdaRen.Xml;

    internal class FJDefaultImporter
    {
        public FJDefaultImporter()
        {
        }

        public FJImportResult Import(FJImportParameters parameters, Document targetDocument)
        {
            // Both files must also exist on disk, beyond the parameters' own check. Otherwise the
            // document is not touched.
            if (!parameters.IsValid() || !File.Exists(parameters.DWGFile) || !File.Exists(parameters.XMLFile))
                return new FJImportResult(targetDocument, "Parameter für FJDefaultImporter sind nicht gültig!");


            FJImportContext context = new FJImportContext(targetDocument, parameters);
            if (!this.ImportDWG(targetDocument, ref context))
                return new FJImportResult(targetDocument, "Fehler beim Import der DWG Datei!");
            // The changes are applied before the XML step. If reading the XML fails later, the
            // imported geometry stays in the document.
            targetDocument.ApplyChanges(true);

            if (!this.CreateLinkedData(ref context))
                return new FJImportResult(targetDocument, "Fehler beim Import der XML Datei!");

            return new FJImportResult(targetDocument, context.GetAddedObjects(), context.ExportedData);
        }

        private bool ImportDWG(Document targetDocument, ref FJImportContext context)
        {
            return new ImportFrom3dCommon(targetDocument)
            {
                ImportSolidBodies = true,
                Import3DNodes = true,
                ImportLayers = true,
                ImportSheetBodies = true,
                ImportWireBodies = true,
                SewTolerance = 0.1,
                CheckImportGeomerty = true,
                RecognizeAnnotation = true,
                Heal = ImportFrom3dOption.HealOn,
                CreateAccurateEdges = ImportFrom3dOption.EdgesNatural | ImportFrom3dOption.EdgesRecreate,
                Mode = ImportFrom3dMode.Objects,
            }.Import(context.Parameters.DWGFile);
        }

        private bool CreateLinkedData(ref FJImportContext context)
        {
            try
            {
                IFJXmlReader reader = FJXmlReaderFactory.CreateReader(FJTargetType.None, context.Parameters.XMLFile);
                context.ExportedData = reader.ReadFJImageExport(context.Parameters.XMLFile);
                return true;
            }
            catch (Exception ex)
            {
                // The error is shown only when a document is active. In every case the step
                // returns false.
                if (Application.ActiveDocument != null)
                {
                    new DiagnosticMessageException(ex.ToString()).ShowMessage(Application.ActiveDocument);
                }
                return false;
            }
        }
    }
}
