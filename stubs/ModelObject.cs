// Stand-in for the host CAD's API: the objects of a document, their ids and their layers.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TFlex.Model
{
    public abstract class ModelObject
    {
        private readonly ModelAttributes _attributes = new ModelAttributes();

        /// <summary>Adds the new object to the document, which gives it the next free id.</summary>
        protected ModelObject(Document document, ObjectType groupType, string name)
        {
            Document = document;
            GroupType = groupType;
            Name = name;
            document.Add(this);
        }

        public Document Document { get; }

        public ObjectId ObjectId { get; internal set; }

        public string Name { get; }

        public ObjectType GroupType { get; }

        public bool IsDisposed { get; internal set; }

        public ModelAttributes GetAttributes() => _attributes;

        /// <summary>The stand-in keeps no model to regenerate.</summary>
        public void MarkChanged()
        {
        }
    }

    public struct ObjectId
    {
        private readonly uint _value;

        private ObjectId(uint value)
        {
            _value = value;
        }

        public static explicit operator uint(ObjectId id) => id._value;

        public static explicit operator ObjectId(uint value) => new ObjectId(value);

        public static bool operator ==(ObjectId a, ObjectId b) => a._value == b._value;

        public static bool operator !=(ObjectId a, ObjectId b) => a._value != b._value;

        public override bool Equals(object obj) => obj is ObjectId id && id._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }

    public class ObjectArray : IEnumerable<ModelObject>
    {
        private readonly List<ModelObject> _objects;

        public ObjectArray(IEnumerable<ModelObject> objects)
        {
            _objects = objects.ToList();
        }

        public IEnumerator<ModelObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum ObjectType
    {
        Layer,
        Node3D,
        Path3D,
        Fragment3D,
        ReferenceNode3D,
        Model3DObjectGroup
    }

    public interface IModelObjectWithLayer
    {
        Layer Layer { get; }
    }

    public class Layer : ModelObject
    {
        private Layer(Document document, string name) : base(document, ObjectType.Layer, name)
        {
        }

        /// <summary>The document's layer of that name, created when missing; null for no name.</summary>
        internal static Layer Get(Document document, string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return document.GetObjects().OfType<Layer>().FirstOrDefault(x => x.Name == name) ?? new Layer(document, name);
        }
    }
}
