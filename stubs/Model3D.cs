// Stand-in for the host CAD's API: the 3D objects, fragments with their reference nodes, groups
// and the 3D view.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TFlex.Model.Model3D.Geometry;

namespace TFlex.Model.Model3D
{
    public abstract class Object3D : ModelObject
    {
        protected Object3D(Document document, ObjectType groupType, string name) : base(document, groupType, name)
        {
        }

        public bool External { get; set; }

        public bool VisibleInScene { get; set; } = true;
    }

    public static class GroupType
    {
        public const ObjectType Fragment3D = ObjectType.Fragment3D;
    }

    public class Node3D : Object3D, IModelObjectWithLayer
    {
        internal Node3D(Document document, string name, Layer layer, Point3D point) : base(document, ObjectType.Node3D, name)
        {
            Layer = layer;
            Geometry = new NodeGeometry(point);
        }

        public Layer Layer { get; }

        public NodeGeometry Geometry { get; }
    }

    public class NodeGeometry
    {
        internal NodeGeometry(Point3D point)
        {
            Point = point;
        }

        public Point3D Point { get; }
    }

    public class Path3D : Object3D, IModelObjectWithLayer
    {
        internal Path3D(Document document, string name, Layer layer) : base(document, ObjectType.Path3D, name)
        {
            Layer = layer;
        }

        public Layer Layer { get; }
    }

    /// <summary>No object of the stand-in's import is a profile or an operation.</summary>
    public abstract class Profile : Object3D
    {
        protected Profile(Document document, ObjectType groupType, string name) : base(document, groupType, name)
        {
        }
    }

    public abstract class Operation : Object3D
    {
        protected Operation(Document document, ObjectType groupType, string name) : base(document, groupType, name)
        {
        }
    }

    public class Fragment3D : Object3D
    {
        private readonly Document _source;

        internal Fragment3D(Document document, Document source, string path)
            : base(document, ObjectType.Fragment3D, document.UniqueName(Path.GetFileNameWithoutExtension(path) + "_"))
        {
            _source = source;
            FullFilePath = path;
            Reference = new References(Document3D.GetNodes3D(source)
                .Select(x => new ReferenceNode3D(document, this, x.Name) { VisibleInScene = x.VisibleInScene }).ToList());
        }

        public string FullFilePath { get; }

        public string DisplayName => Path.GetFileNameWithoutExtension(FullFilePath);

        public References Reference { get; }

        public bool Separated { get; set; }

        public bool AttributesFromSource { get; set; }

        public Document GetFragmentDocument(bool load) => _source;
    }

    public class ReferenceNode3D : Object3D
    {
        internal ReferenceNode3D(Document document, Fragment3D owner, string name) : base(document, ObjectType.ReferenceNode3D, name)
        {
            Owner = owner;
        }

        public ModelObject Owner { get; }
    }

    public class References : IEnumerable<ModelObject>
    {
        private readonly List<ReferenceNode3D> _nodes;

        internal References(List<ReferenceNode3D> nodes)
        {
            _nodes = nodes;
        }

        public ModelObject FindByName(string name) => _nodes.FirstOrDefault(x => x.Name == name);

        public IEnumerator<ModelObject> GetEnumerator() => _nodes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Model3DObjectGroup : Object3D
    {
        private readonly List<Object3D> _items = new List<Object3D>();

        public Model3DObjectGroup(Document document, string name, ObjectType type) : base(document, type, name)
        {
        }

        public IEnumerable<Object3D> Items => _items;

        public void Add(Object3D obj)
        {
            _items.Add(obj);
        }
    }

    public static class Document3D
    {
        public static IEnumerable<Node3D> GetNodes3D(Document document) => document.GetObjects().OfType<Node3D>();
    }

    /// <summary>The stand-in renders nothing, so the camera does not move.</summary>
    public class View3D : View
    {
        public void MoveCameraToContainPoints(FloatVector[] points, double margin, bool animate)
        {
        }
    }
}
