using System.Collections.Generic;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    public class FJExportedData
    {
        public string Version { get; protected internal set; }
        public string INSUNITS { get; protected internal set; }

        public string Name { get; protected internal set; }

        /// <summary>
        /// Set only by the four-argument constructor. The parameterless one leaves it null.
        /// </summary>
        public virtual IEnumerable<FJExportedImageDataEntry> Images { get; }

        public FJExportedData()
        {

        }

        /// <summary>
        /// Note the argument order: name, units, then version, which differs from the property
        /// order.
        /// </summary>
        public FJExportedData(string name, string insunits, string version, IEnumerable<FJExportedImageDataEntry> images)
        {
            Version = version;
            INSUNITS = insunits;
            Name = name;
            Images = images;
        }
    }
}
