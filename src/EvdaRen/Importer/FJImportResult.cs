/*
 * Holds the outcome of an import: success flag, message, document, the list of added objects and
 * the data read from the XML. The typed views filter that list each time they are read.
 * RemoveObjects lets later processing drop objects that were deleted from the document.
 */
namespace WELBETOR.Plugins.Intergration.EvdaRen.Importer
{
  using WELBETOR.Plugins.Intergration.EvdaRen.Data;
  using TFlex.Model;
  using TFlex.Model.Model3D;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public class FJImportResult
  {
    public bool Success { get; }
    public string Message { get; }
    public Document Document { get; }
    private List<ModelObject> _importedObjects = new List<ModelObject>();
    public IEnumerable<ModelObject> Objects { get { return this._importedObjects; } }
    public IEnumerable<Node3D> Nodes3D { get { return GetObjects<Node3D>(); } }
    public IEnumerable<Path3D> Pathes3D { get { return GetObjects<Path3D>(); } }
    public IEnumerable<Operation> Operations { get { return GetObjects<Operation>(); } }
    public IEnumerable<Layer> Layers { get { return this.GetObjects(ObjectType.Layer).Cast<Layer>(); } }
    /// <summary>
    /// Returns the distinct GroupType values among the imported objects, in the order they first
    /// appear.
    /// </summary>
    public IEnumerable<ObjectType> Groups { get { return (from x in this._importedObjects group x by x.GroupType into x select x.Key); } }

    public FJExportedData ExportedData { get; }

    internal FJImportResult(Document document, IEnumerable<ModelObject> objects, FJExportedData exportedData)
    {
      this.Success = true;
      this.Document = document;
      this._importedObjects.AddRange(objects);
      this.ExportedData = exportedData;
    }

    /// <summary>
    /// A failure result carries only the flag and the message, and its object list stays empty.
    /// </summary>
    internal FJImportResult(Document document, string errorMessage)
    {
      this.Success = false;
      this.Message = errorMessage;
    }

    public void RemoveObjects(ObjectArray array)
    {
      // Matches objects by ObjectId as uint and replaces the list with a filtered copy. A sequence
      // taken from Objects before this call still holds the removed objects.
      var ids = array.Select(x => (uint)x.ObjectId).ToList();
      this._importedObjects = this._importedObjects.Where(x => !ids.Contains((uint)x.ObjectId)).ToList();
    }

    public IEnumerable<ModelObject> GetObjects(ObjectType type)
    {
      return this._importedObjects.Where(x => x.GroupType == type);
    }

    public IEnumerable<T> GetObjects<T>()
    {
      return _importedObjects.Where(x => x is T).Cast<T>();
    }
  }
}
