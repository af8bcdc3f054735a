/*
 * Treats two model objects as equal when their object ids match as unsigned integers, so separate
 * ModelObject instances carrying the same id count as one in hashed collections.
 */
using System.Collections.Generic;
using TFlex.Model;

namespace WELBETOR.Plugins.Intergration
{
    class ModelObjectByIdEqualityComparer : EqualityComparer<ModelObject>
    {
        private static EqualityComparer<ModelObject> _instance = new ModelObjectByIdEqualityComparer();

        public static EqualityComparer<ModelObject> Default => _instance;

        public override bool Equals(ModelObject x, ModelObject y)
        {
            return (uint)x.ObjectId == (uint)y.ObjectId;
        }

        public override int GetHashCode(ModelObject obj)
        {
            return ((uint)obj.ObjectId).GetHashCode();
        }
    }
}
