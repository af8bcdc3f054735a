/*
 * Typed view of LinkedData whose Data hides the base property and casts the stored object to T.
 */
using System;
using TFlex.Model;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    class LinkedData<T> : LinkedData
    {
        new public T Data 
        {
            get => (T)base.Data;
            set => base.Data = value;
        }

        public LinkedData(uint objectId, Func<uint, ModelObject> objectGetterFunction, T data) : base(objectId, objectGetterFunction, data)
        {
        }

        /// <summary>
        /// This overload's lookup converts the uint to the T-FLEX ObjectId type and calls
        /// document.GetObjectById on every ModelObject read.
        /// </summary>
        public LinkedData(uint objectId, Document document, T data) : base(objectId, x => document.GetObjectById((ObjectId)x), data)
        {
        }
    }
}
