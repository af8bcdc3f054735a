// Stand-in for the host CAD's API: a document with its objects, ids, attributes, change blocks,
// diagnostics and selection. Save writes a plain text format of the stand-in's own: one line a
// record, fields split by one space, each field URI-escaped:
//   document 3D|2D
//   attribute int|text NAME VALUE
//   node NAME X Y Z VISIBLE(1|0) LAYER
//   node-attribute int|text NAME VALUE      (belongs to the node above)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TFlex.Model.Model3D;
using TFlex.Model.Model3D.Geometry;

namespace TFlex.Model
{
    public class Document
    {
        private readonly List<ModelObject> _objects = new List<ModelObject>();
        private readonly ModelAttributes _attributes = new ModelAttributes();
        // One list per open change block: the objects created in it.
        private readonly List<List<ModelObject>> _changes = new List<List<ModelObject>>();
        private uint _nextId = 1;

        internal Document(string path, bool is3D)
        {
            FilePath = path;
            ActiveView = is3D ? new View3D() : new View();
        }

        public string FilePath { get; }

        public string FileName => FilePath == null ? null : Path.GetFileName(FilePath);

        public View ActiveView { get; private set; }

        public List<DiagnosticsMessage> Diagnostics { get; } = new List<DiagnosticsMessage>();

        public Selection Selection { get; } = new Selection();

        internal List<Plugin> AttachedPlugins { get; } = new List<Plugin>();

        public ModelAttributes GetAttributes() => _attributes;

        /// <summary>Makes the document's object and selection events reach the plug-in.</summary>
        public void AttachPlugin(Plugin plugin)
        {
            if (!AttachedPlugins.Contains(plugin))
                AttachedPlugins.Add(plugin);
        }

        internal void Add(ModelObject obj)
        {
            obj.ObjectId = (ObjectId)_nextId++;
            _objects.Add(obj);
            _changes.LastOrDefault()?.Add(obj);
        }

        internal string UniqueName(string prefix)
        {
            int n = 1;
            while (GetObjectByName(prefix + n) != null)
                n++;
            return prefix + n;
        }

        public ObjectArray GetObjects() => new ObjectArray(_objects);

        public ModelObject GetObjectById(ObjectId id) => _objects.FirstOrDefault(x => x.ObjectId == id);

        public ModelObject GetObjectByName(string name) => _objects.FirstOrDefault(x => x.Name == name);

        public bool DeleteObjects(ObjectArray objects, DeleteOptions options)
        {
            foreach (ModelObject obj in objects)
            {
                _objects.Remove(obj);
                _changes.ForEach(x => x.Remove(obj));
                obj.IsDisposed = true;
            }
            return true;
        }

        public void BeginChanges(string name)
        {
            _changes.Add(new List<ModelObject>());
        }

        public bool IsChanging() => _changes.Count > 0;

        public ChangesResult EndChanges() => EndChanges(true, true);

        /// <summary>Closes the innermost block; its objects then belong to the enclosing one.</summary>
        public ChangesResult EndChanges(bool regenerate, bool storeUndo)
        {
            if (_changes.Count == 0)
                return ChangesResult.Error;
            List<ModelObject> block = _changes[_changes.Count - 1];
            _changes.RemoveAt(_changes.Count - 1);
            _changes.LastOrDefault()?.AddRange(block);
            return ChangesResult.Done;
        }

        /// <summary>Closes the innermost block and deletes the objects created in it.</summary>
        public void CancelChanges()
        {
            if (_changes.Count == 0)
                return;
            List<ModelObject> block = _changes[_changes.Count - 1];
            _changes.RemoveAt(_changes.Count - 1);
            DeleteObjects(new ObjectArray(block), new DeleteOptions());
        }

        /// <summary>The stand-in keeps no model to regenerate; changes take effect at once.</summary>
        public void ApplyChanges(bool regenerate = true)
        {
        }

        /// <summary>The stand-in keeps no undo history.</summary>
        public void MergeTwoTailUndoBlocks()
        {
        }

        /// <summary>
        /// Adds the saved document at path as a fragment with one reference node per node, then
        /// tells the attached plug-ins about the new object.
        /// </summary>
        public Fragment3D InsertFragment(string path)
        {
            var fragment = new Fragment3D(this, Load(path), Path.GetFullPath(path));
            foreach (Plugin plugin in AttachedPlugins.ToList())
                plugin.ObjectCreated(new ObjectEventArgs(this, fragment));
            return fragment;
        }

        public void Save()
        {
            var lines = new List<string> { Line("document", ActiveView is View3D ? "3D" : "2D") };
            lines.AddRange(_attributes.Fields().Select(x => Line(new[] { "attribute" }.Concat(x).ToArray())));
            foreach (Node3D node in _objects.OfType<Node3D>())
            {
                Point3D p = node.Geometry.Point;
                lines.Add(Line("node", node.Name, Number(p.X), Number(p.Y), Number(p.Z), node.VisibleInScene ? "1" : "0", node.Layer?.Name ?? ""));
                lines.AddRange(node.GetAttributes().Fields().Select(x => Line(new[] { "node-attribute" }.Concat(x).ToArray())));
            }
            File.WriteAllLines(FilePath, lines);
        }

        public void Close()
        {
            if (Application.ActiveDocument == this)
                Application.ActiveDocument = null;
        }

        internal static Document Load(string path)
        {
            var document = new Document(path, true);
            Node3D node = null;
            foreach (string line in File.ReadAllLines(path).Where(x => x.Length > 0))
            {
                string[] f = line.Split(' ').Select(Uri.UnescapeDataString).ToArray();
                if (f[0] == "document" && f.Length == 2)
                    document.ActiveView = f[1] == "3D" ? new View3D() : new View();
                else if (f[0] == "attribute" && f.Length == 4)
                    document._attributes.Set(f[1], f[2], f[3]);
                else if (f[0] == "node" && f.Length == 7)
                    node = new Node3D(document, f[1], Layer.Get(document, f[6]), new Point3D(Parse(f[2]), Parse(f[3]), Parse(f[4]))) { VisibleInScene = f[5] == "1" };
                else if (f[0] == "node-attribute" && f.Length == 4 && node != null)
                    node.GetAttributes().Set(f[1], f[2], f[3]);
                else
                    throw new InvalidDataException($"{path}: not a saved document: {line}");
            }
            return document;
        }

        private static string Line(params string[] fields) => string.Join(" ", fields.Select(Uri.EscapeDataString));

        private static string Number(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        internal static double Parse(string value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public class ModelAttributes
    {
        private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        /// <summary>0 when the attribute is absent.</summary>
        public int GetIntAttribute(string name) => _ints.TryGetValue(name, out int value) ? value : 0;

        public void SetIntAttribute(string name, int value)
        {
            _ints[name] = value;
        }

        /// <summary>An empty string when the attribute is absent.</summary>
        public string GetTextAttribute(string name) => GetTextAttributeIfExist(name) ?? "";

        /// <summary>Null when the attribute is absent.</summary>
        public string GetTextAttributeIfExist(string name) => _texts.TryGetValue(name, out string value) ? value : null;

        public void SetTextAttribute(string name, string value)
        {
            _texts[name] = value ?? "";
        }

        internal IEnumerable<string[]> Fields()
        {
            return _ints.Select(x => new[] { "int", x.Key, x.Value.ToString(CultureInfo.InvariantCulture) })
                .Concat(_texts.Select(x => new[] { "text", x.Key, x.Value }));
        }

        internal void Set(string kind, string name, string value)
        {
            if (kind == "int")
                SetIntAttribute(name, int.Parse(value, CultureInfo.InvariantCulture));
            else
                SetTextAttribute(name, value);
        }
    }

    public class Selection
    {
        internal List<ModelObject> Objects { get; set; } = new List<ModelObject>();

        public ObjectArray GetAllObjects() => new ObjectArray(Objects);
    }

    /// <summary>A document's view; a 3D document's is a View3D.</summary>
    public class View
    {
    }

    public class DiagnosticsMessage
    {
        public DiagnosticsMessage(DiagnosticsMessageType type, string text)
        {
            Type = type;
            Text = text;
        }

        public DiagnosticsMessageType Type { get; }

        public string Text { get; }
    }

    public enum DiagnosticsMessageType
    {
        Error
    }

    public enum ChangesResult
    {
        Done,
        Error
    }

    public class DeleteOptions
    {
        public bool Silent { get; set; }

        public bool DisableMacrosSmartFragments { get; set; }
    }
}
