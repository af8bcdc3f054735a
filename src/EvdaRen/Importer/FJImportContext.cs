/*
 * Finds which model objects an import added to a document by comparing them with a snapshot taken
 * when the context is built.
 */
namespace WELBETOR.Plugins.Intergration.EvdaRen.Importer
{
  using WELBETOR.Plugins.Intergration.EvdaRen.Data;
  using TFlex.Model;
  using System.Collections.Generic;
  using System.Linq;

  internal class FJImportContext
  {
    public FJExportedData ExportedData { get; set; }
    public FJImportParameters Parameters { get; }
    public Document Document { get; set; }
    /// <summary>
    /// Yields each document object whose ObjectId is not in ExistingObjects, scanning that list
    /// once per object. Enumeration stops at the first null entry. It runs lazily, so it reflects
    /// the document at the moment it is enumerated.
    /// </summary>
    public IEnumerable<ModelObject> GetAddedObjects()
    {
      var allObjects = Document?.GetObjects();

      ModelObject obj;
      using (IEnumerator<ModelObject> enumerator = allObjects.GetEnumerator())
      {
          while (enumerator.MoveNext())
          {
            obj = enumerator.Current;

            if (obj == null)
            {
              break;
            }

            if (this.ExistingObjects.FirstOrDefault(x => x.ObjectId == obj.ObjectId) == null)
            {
             yield return obj;
            }
          }
      }

      yield break;
    }

    public List<ModelObject> ExistingObjects { get; } = new List<ModelObject>();

    public FJImportContext(Document doc)
    {
      this.Document = doc;
      foreach (ModelObject mo in doc.GetObjects())
      {
        ExistingObjects.Add(mo);
      }
    }

    public FJImportContext(Document doc, FJImportParameters parameters) : this(doc)
    {
      this.Parameters = parameters;
    }
  }
}
