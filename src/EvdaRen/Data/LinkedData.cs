/*
 * Ties data to a model object by id and resolves the object through a supplied lookup function
 * each time ModelObject is read.
 */
using System;
using TFlex.Model;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    class LinkedData : ILinkedData
    {
        public uint ObjectId { get; }

        private Func<uint, ModelObject> _modelObjectGetterFunction;

        /// <summary>
        /// A null getter makes ModelObject null; no object is cached, so every read invokes the
        /// getter again with ObjectId.
        /// </summary>
        public ModelObject ModelObject => _modelObjectGetterFunction?.Invoke(ObjectId);

        public virtual object Data { get; protected set; }

        protected internal LinkedData(uint objectId, Func<uint, ModelObject> objectGetterFunction, object data = null)
        {
            ObjectId = objectId;
            _modelObjectGetterFunction = objectGetterFunction;
            Data = data;
        }
    }
}
