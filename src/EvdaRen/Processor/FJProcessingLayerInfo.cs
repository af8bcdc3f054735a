/*
 * Mirrors a layer hierarchy as a tree of info nodes, each keeping its source layer and a dotted
 * full name. A node links itself into its parent's child list when it is constructed, so the tree
 * is built by creating parents before children, with no separate add call.
 */
using System.Collections.Generic;
using TFlex.Model;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Processor
{
    [System.Diagnostics.DebuggerDisplay("{FullName}")]
    internal class FJProcessingLayerInfo
    {
        public TFlex.Model.Layer OriginalLayer { get; }
        public FJProcessingLayerInfo ParentLayerInfo { get; }
        public IEnumerable<FJProcessingLayerInfo> Children => _children;

        public string Name { get; }

        /// <summary>
        /// Built recursively from the root down: root A, child B and grandchild C give A.B.C.
        /// </summary>
        public string FullName
        {
            get
            {
                if (ParentLayerInfo == null)
                {
                    return Name;
                }
                else
                {
                    return ParentLayerInfo.FullName+"."+Name;
                }
            }
        }

        private List<FJProcessingLayerInfo> _children = new List<FJProcessingLayerInfo>();

        public FJProcessingLayerInfo(string name, TFlex.Model.Layer originalLayer, FJProcessingLayerInfo parent)
        {
            Name = name;
            OriginalLayer = originalLayer;

            ParentLayerInfo = parent;
            ParentLayerInfo?._children.Add(this);
        }
    }
}
