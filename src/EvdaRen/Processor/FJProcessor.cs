/*
 * Post-processes an import result according to FJSettings and returns a context holding counts and
 * the ids of created objects. Process can first delete nodes that share coordinates, and can then
 * turn the layer names into a tree of nested 3D object groups. It then marks nodes, paths and
 * profiles as external, attaches image paths and types from the XML data to matching nodes, and
 * records the node list in document attributes. Duplicate removal runs first so the later buffers
 * and groups never contain deleted nodes. Node attributes are written before the document
 * attributes because the document attributes copy each node's image type.
 */
namespace WELBETOR.Plugins.Intergration.EvdaRen.Processor
{
  using WELBETOR.Plugins.Intergration.EvdaRen.Data;
  using WELBETOR.Plugins.Intergration.EvdaRen.Importer;
  using TFlex.Model;
  using TFlex.Model.Model3D;
  using TFlex.Model.Model3D.Geometry; 
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.IO;

  public class FJProcessor
  {
    public FJSettings Settings { get; }

    public FJProcessor(FJSettings settings)
    {
      this.Settings = settings;
    }

    public FJProcessingContext Process(FJImportResult import, string topLevelFolder)
    {
      FJProcessingContext context = new FJProcessingContext();

      if (Settings.RemoveDublicateCoordinateNodes) {
        CleanUpCoordinateNodes(import, context);
      }

      if (Settings.ConvertLayerStructureToFolderStructure) {
        var structure = CreateLayerInfo(import, context);

        var layeredObjects = import.GetObjects<IModelObjectWithLayer>().ToArray();

        CreateModel3DObjectGroups(structure, import, context, layeredObjects);
      }

      // The buffers are taken after cleanup. The node array also sets the order of the fj-nodename
      // and fj-nodetype indices.
      var nodeBuffer = import.Nodes3D.ToArray();
      var pathBuffer = import.Pathes3D.ToArray();
      var profileBuffer = import.GetObjects<Profile>().ToArray();

      PrepareDocument(import, nodeBuffer.Cast<Object3D>());
      PrepareDocument(import, pathBuffer.Cast<Object3D>());
      PrepareDocument(import, profileBuffer.Cast<Object3D>());

      WriteInfoIntoNodes(import, nodeBuffer, topLevelFolder);
      WriteInfoIntoDocument(import, nodeBuffer);

      return context;
    }

    private void WriteInfoIntoDocument(FJImportResult import, Node3D[] nodeBuffer)
    {
      ModelAttributes attr = import.Document.GetAttributes();

      // Markierung, dass Dokument aus dem Import stammt
      attr.SetIntAttribute(FJImportedObject.FRAGMENT_ATTRIBUTE_KEY, 1);

      // Speichern der Knoten-Anzahl
      attr.SetIntAttribute("fj-nodecount", nodeBuffer.Length);

      int counter = 0;
      // Indices run from 0 to fj-nodecount minus 1 in buffer order, so fj-nodename-i and
      // fj-nodetype-i belong to the same node.
      foreach (Node3D node in nodeBuffer) {
        // Schreiben von Namen und Typ in das Dokument um zu wissen welche Knoten auf Bilddaten verweisen

        string name = string.Format("fj-nodename-{0}", counter);
        string type = string.Format("fj-nodetype-{0}", counter);

        attr.SetTextAttribute(name, node.Name);
        attr.SetTextAttribute(type, node.GetAttributes().GetTextAttribute("fj-image-type"));

        counter++;
      }
    }

    private void PrepareDocument(FJImportResult import, IEnumerable<Object3D> buffer)
    {
      foreach (Object3D node in buffer) {
        node.External = true;
        node.MarkChanged();
      }
    }

    private void CleanUpCoordinateNodes(FJImportResult result, FJProcessingContext context)
    {
      // Does nothing unless IsChanging() returns true. In that case no node is removed or counted.
      if (!result.Document.IsChanging()) {
        return;
      }

      var nodes = result.Nodes3D.ToList();

      // Sorting by X, then Y, then Z places equal points next to each other, so duplicates can be
      // found by comparing neighbours only.
      nodes.Sort(new Comparison<Node3D>((x, y) => {
        int value = x.Geometry.Point.X.CompareTo(y.Geometry.Point.X);
        if (value == 0)
          value = x.Geometry.Point.Y.CompareTo(y.Geometry.Point.Y);
        if (value == 0)
          value = x.Geometry.Point.Z.CompareTo(y.Geometry.Point.Z);
        return value;
      }));

      var dublicateNodes = new List<Node3D>();

      // Each node is compared with its predecessor, which may itself be a duplicate, and the first
      // node of each run is kept. For example, with a threshold of 0.01 the sorted points (0,0,0),
      // (0,0,0.005) and (1,0,0) mark only the second point.
      for (int i = 1; i < nodes.Count; i++) {
        Node3D previous = nodes[i - 1];
        Node3D current = nodes[i];

        double distance = current.Geometry.Point.Distance(previous.Geometry.Point);

        if (distance <= Settings.IdenticalCoordinatesDistanceThreshold) {
          dublicateNodes.Add(current);
        }
      }

      if (dublicateNodes.Count > 0) {
        ObjectArray dublicateNodesArray = new ObjectArray(dublicateNodes.Cast<ModelObject>());

        // The nodes are removed from the result first, so Nodes3D and the later buffers no longer
        // return them. They are then deleted silently from the document.
        result.RemoveObjects(dublicateNodesArray);

        result.Document.DeleteObjects(dublicateNodesArray, new DeleteOptions() {
          Silent = true,
          DisableMacrosSmartFragments = true,
        });

        result.Document.ApplyChanges();

        context.RemovedDublicateNodeCount = dublicateNodes.Count;
      }
    }

    /// <summary>
    /// Splits each layer name at its dots into a path and builds the entries level by level,
    /// linking each entry to the entry for its parent path. It returns only the entries that have
    /// no parent.
    /// </summary>
    private IEnumerable<FJProcessingLayerInfo> CreateLayerInfo(FJImportResult importResult, FJProcessingContext context, string delimiter = "\\.")
    {
      if (!importResult.Document.IsChanging()) {
        return Enumerable.Empty<FJProcessingLayerInfo>();
      }

      var layers = importResult.Layers.ToList();

      // One leading dot is dropped before splitting, so '.A.B' and 'A.B' both give [A, B]. The
      // pattern matches a literal dot.
      var pairedList = layers.Select(x => new {
        Information = Regex.Split(x.Name.StartsWith(".") ? x.Name.Substring(1) : x.Name, delimiter),
        Layer = x,
      }).Select(x => new ValueTuple<string[], Layer>(x.Information, x.Layer)).ToList();

      pairedList.Sort(new Comparison<(string[] Information, Layer Layer)>((x, y) => x.Information.Length.CompareTo(y.Information.Length)));

      List<FJProcessingLayerInfo> builtInfos = new List<FJProcessingLayerInfo>();

      int levelCounter = 1; 

      // Levels are handled from 1 upward, so a parent already exists before its children look it
      // up. The loop ends once no remaining path is at least as deep as the next level. A gap does
      // not stop it: with only 'A' and 'A.B.C', level 2 is empty and level 3 still runs. 'A.B' is
      // then not found, so 'C' becomes a root.
      while (pairedList.Count > 0) {
        var currentLevelElements = pairedList.Where(x => x.Item1.Length == levelCounter).ToArray();

        foreach (var node in currentLevelElements) {
          int parentIndex = levelCounter - 1;

          string currentName = node.Item1[levelCounter -1];

          FJProcessingLayerInfo parentLayer = null;

          if (parentIndex > 0) {

            // Joins the first levelCounter-1 segments. For example, [A, B, C] at level 3 gives
            // 'A.B'.
            string parentName = string.Join(".", node.Item1, 0, parentIndex);

            // Parents are looked up by their whole layer path, so "A.B" and "X.B" stay apart.
            parentLayer = builtInfos.Find(x => x.OriginalLayer.Name.TrimStart('.') == parentName);
          }

          builtInfos.Add(new FJProcessingLayerInfo(currentName, node.Item2, parentLayer));
        }

        pairedList.RemoveAll(x => x.Item1.Length == levelCounter);

        levelCounter++;

        if (!pairedList.Any(x => x.Item1.Length >= levelCounter)) {
          break;
        }
      }

      // Only root entries are returned. CreateModel3DObjectGroups reaches the deeper entries
      // through each entry's Children.
      return builtInfos.Where(x => x.ParentLayerInfo == null).ToArray();
    }

    private void CreateModel3DObjectGroups(IEnumerable<FJProcessingLayerInfo> structure, FJImportResult importResult, FJProcessingContext context, IEnumerable<IModelObjectWithLayer> layeredObjects)
    {
      // An empty structure, including the one returned when IsChanging() is false, creates no
      // groups.
      if (!structure.Any()) {
        return;
      }

      // One root group, named by LayerStructureRootName, holds a subgroup for each top-level
      // layer. Every group's id is recorded in context.CreatedObjects.
      var mainGroup = new Model3DObjectGroup(importResult.Document, Settings.LayerStructureRootName, ObjectType.Model3DObjectGroup);
      context.CreatedObjects.Add((uint)mainGroup.ObjectId);
      
      foreach (var currentLayer in structure) {
        var subGroup = new Model3DObjectGroup(importResult.Document, currentLayer.Name, ObjectType.Model3DObjectGroup);
        context.CreatedObjects.Add((uint)subGroup.ObjectId);

        // Objects are matched to a layer by ObjectId. A missing layer on either side counts as id
        // 0, so objects without a layer match an entry whose OriginalLayer is null.
        var objectsInThisLayer = layeredObjects
          .Where(x => (uint)(x.Layer?.ObjectId ?? (ObjectId)0u) == (uint)(currentLayer.OriginalLayer?.ObjectId ?? (ObjectId)0u));

        foreach (var layerObject in objectsInThisLayer) {
          if (layerObject is Object3D object3D) {
            subGroup.Add(object3D);
          }
        }

        mainGroup.Add(subGroup as Object3D);

        CreateSingleModel3DObjectGroup(subGroup, currentLayer, importResult, context, layeredObjects);
      }

      importResult.Document.ApplyChanges();
    }

    /// <summary>
    /// Recurses depth-first through Children. It creates one group per child layer under
    /// parentGroup and fills it with that layer's 3D objects, using the same id match as the top
    /// level.
    /// </summary>
    private void CreateSingleModel3DObjectGroup(Model3DObjectGroup parentGroup, FJProcessingLayerInfo layer, FJImportResult importResult, FJProcessingContext context, IEnumerable<IModelObjectWithLayer> layeredObjects)
    {
      foreach (var child in layer.Children) {
        var childGroup = new Model3DObjectGroup(importResult.Document, child.Name, ObjectType.Model3DObjectGroup);
        context.CreatedObjects.Add((uint)childGroup.ObjectId);

        var objectsInThisLayer = layeredObjects.Where(x => (uint)(x.Layer?.ObjectId ?? (ObjectId)0u) == (uint)(child.OriginalLayer?.ObjectId ?? (ObjectId)0u));
        foreach (var layerObject in objectsInThisLayer) {
          if (layerObject is Object3D object3D) {
            childGroup.Add(object3D);
          }
        }

        parentGroup.Add(childGroup as Object3D);

        CreateSingleModel3DObjectGroup(childGroup, child, importResult, context, layeredObjects);
      }
    }

    /// <summary>
    /// Collects the non-group items of the group and, recursively, those of every nested group,
    /// with direct items first.
    /// </summary>
    private IEnumerable<ModelObject> FindNonGroupObjects(Model3DObjectGroup group)
    {
      var objects = new List<ModelObject>();

      var directObjects = group.Items.Where(x => !(x is Model3DObjectGroup));
      var subgroups = group.Items.Where(x => x is Model3DObjectGroup).Cast<Model3DObjectGroup>();

      objects.AddRange(directObjects);

      foreach (var subgroup in subgroups) {
        var objectsInSubgroup = this.FindNonGroupObjects(subgroup);

        objects.AddRange(objectsInSubgroup);
      }

      return objects;
    }

    /// <summary>
    /// Normalisiert die übergebenen Pfade.
    /// Da das Messprogramm intern die Ausführung im Root-Ordner vornimmt sind die Pfade im XML alle relative
    /// Pfade, die von seinem Standpunkt ausgehen. Daher müssen die Pfade relativ zum aktuellen Verzeichnis
    /// neu interpretiert werden.
    /// </summary>
    /// <param name="path">Zu normalisierender Pfad</param>
    /// <param name="topLevelFolder">Ordner aus dem wir gestartet sind</param>
    private static string NormalizePath(string path, string topLevelFolder)
    {
      if (string.IsNullOrWhiteSpace(path))
        throw new ArgumentException("Path is empty", nameof(path));

      // For paths that start with a dot and a slash or backslash, the prefix is kept and the rest
      // is combined with the folder. For example, '.\img\a.png' with 'run1' gives
      // '.\run1\img\a.png'. Other paths are combined directly, and a rooted path replaces the
      // folder, as Path.Combine does.
      if (path.StartsWith(".\\")) {
        var s = path.Substring(2);
        var total = Path.Combine(topLevelFolder, s);
        return ".\\" + total;
      }
      else if (path.StartsWith("./")) {
        var s = path.Substring(2);
        var total = Path.Combine(topLevelFolder, s);
        return "./" + total;
      }

      return Path.Combine(topLevelFolder, path);
    }

    private void WriteInfoIntoNodes(FJImportResult import, IEnumerable<Node3D> nodeBuffer, string topLevelFolder)
    {
      foreach (FJExportedImageDataEntry entry in import.ExportedData.Images) {
        // Entry coordinates are scaled by 0.001 before matching, so (1500, 0, 0) is looked up at
        // (1.5, 0, 0).
        var point = new Point3D(entry.Coordinates) * 0.001;
        Node3D node = FindNodeAtCoordinates(point, nodeBuffer);
        // An entry with no node within the threshold is skipped without notice.
        if (node != null) {
          ModelAttributes attributes = node.GetAttributes();
          attributes?.SetTextAttribute("fj-image-path", NormalizePath(entry.Path, topLevelFolder));
          attributes?.SetTextAttribute("fj-image-type", entry.Type);
        }
      }
    }

    private Node3D FindNodeAtCoordinates(BasePoint3D coords, IEnumerable<Node3D> nodeBuffer)
    {
      // Returns the first node in buffer order that lies within
      // IdenticalCoordinatesDistanceThreshold, which is not necessarily the nearest node.
      return nodeBuffer.FirstOrDefault(x => x.Geometry.Point.Distance(coords) <= Settings.IdenticalCoordinatesDistanceThreshold);
    }

    /// <summary>
    /// Returns whether the group holds a non-group item at any depth. It adds to emptyGroups every
    /// nested subgroup that holds none, inner groups before their parents. All items are visited
    /// even after a match, so every empty subgroup is collected, and the group passed in is never
    /// added itself.
    /// </summary>
    private bool ContainsAnyNonGroupItems(Model3DObjectGroup group, List<Model3DObjectGroup> emptyGroups)
    {
      bool hasNonGroupItems = false;

      foreach (var subobject in group.Items) {
        if (subobject is Model3DObjectGroup subgroup) {
          if (this.ContainsAnyNonGroupItems(subgroup, emptyGroups)) {
            hasNonGroupItems = true;
          }
          else {
            emptyGroups.Add(subgroup);
          }
        }
        else {
          hasNonGroupItems = true;
        }
      }

      return hasNonGroupItems;
    }
  }
}
