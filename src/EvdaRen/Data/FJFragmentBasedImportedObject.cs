/*
 * Wraps a 3D fragment as an imported object, in which a reference node counts as image-linked when
 * the fragment has a non-blank text attribute named after that node. Queries iterate
 * Fragment.Reference, keep only ReferenceNode3D items and build fresh link objects on each call.
 * The link objects parse the attribute's JSON through FragmentNodeAttribute and cache the image
 * path and type per link instance. Validity requires a non-null, undisposed fragment; Document and
 * Object forward to it, and the identity is the fragment name.
 */
using System.Collections.Generic;
using System.Linq;
using TFlex.Model;
using TFlex.Model.Model3D;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    class FJFragmentBasedImportedObject : IFJImportedObject
    {
        public Fragment3D Fragment { get; private set; }

        public Document Document => Fragment.Document;

        public ModelObject Object => Fragment;

        public string ObjectId => Fragment?.Name;

        public string DisplayName => Fragment?.DisplayName;

        #region Методы-хелперы

        private bool _shouldDisplayNonLinked = true;

        public FJFragmentBasedImportedObject(Fragment3D fragment)
        {
            Fragment = fragment;
        }

        /// <summary>
        /// Функция для смены видимости групп узлов
        /// distinct означает, не только нужные скрываем, но и остальные тоже делаем видимыми или невидимыми
        /// </summary>
        /// <param name="nodeIds"></param>
        public void ChangeNodeVibility(IEnumerable<uint> nodeIds, bool visible, bool distinct)
        {
            if (!IsObjectValid())
            {
                return;
            }
            // Same change-block rule as the document variant: begin and end only if no change is
            // already in progress on the fragment's document.
            bool workInTransaction = false;
            if (!Fragment.Document.IsChanging())
            {
                Fragment.Document.BeginChanges("Knoten sichtbarkeit");
                workInTransaction = true;
            }

            
            // бахнем из fragment-а
            foreach (var node in Fragment.Reference)
            {
                if (node is ReferenceNode3D node3)
                {
                    // Example: nodeIds {3} with visible true and distinct true shows node 3 and
                    // hides every other reference node.
                    if (nodeIds.Contains((uint)node3.ObjectId))
                    {
                        node3.VisibleInScene = visible;
                    }
                    else if (distinct)
                    {
                        node3.VisibleInScene = !visible;
                    }
                }
            }


            if (workInTransaction)
            {
                Fragment.Document.EndChanges();
            }
        }

        public IEnumerable<IImageNodeLink> GetImageNodeLinks()
        {
            if (!IsObjectValid())
            {
                return Enumerable.Empty<IImageNodeLink>();
            }

            var output = new List<IImageNodeLink>();

            foreach (var node in Fragment.Reference)
            {
                if (node is ReferenceNode3D node3)
                {
                    // The attribute is looked up by the node's Name, so a node whose name has no
                    // matching fragment attribute produces no link.
                    if (!string.IsNullOrWhiteSpace(Fragment.GetAttributes().GetTextAttribute(node3.Name)))
                    {
                        output.Add(new FJFragmentBaseImageLink(Fragment, (uint)node3.ObjectId, node3.Name));
                    }
                }
            }

            return output;
        }

        public IEnumerable<IImageNodeLink> GetVisibleNodeLinks()
        {
            if (!IsObjectValid())
            {
                return Enumerable.Empty<IImageNodeLink>();
            }

            var output = new List<IImageNodeLink>();
            foreach (var node in Fragment.Reference)
            {
                if (node is ReferenceNode3D node3 && node3.VisibleInScene && !string.IsNullOrWhiteSpace(Fragment.GetAttributes().GetTextAttribute(node3.Name)))
                {
                    output.Add(new FJFragmentBaseImageLink(Fragment, (uint)node3.ObjectId, node3.Name));
                }
            }
            return output;
        }

        public IImageNodeLink GetImageNodeLink(ModelObject selectedObject)
        {
            if (!IsObjectValid())
            {
                return null;
            }
            IImageNodeLink output = null;
            // The node must be owned by this fragment and have a non-blank attribute; otherwise
            // the result is null.
            if (selectedObject is ReferenceNode3D node && node.Owner == Fragment && !string.IsNullOrWhiteSpace(Fragment.GetAttributes().GetTextAttribute(node.Name)))
            {
                output = new FJFragmentBaseImageLink(Fragment, (uint)node.ObjectId, node.Name);
            }
            return output;
        }

        public bool IsObjectValid()
        {
            // Gives false when Fragment is null or disposed; comparing with == false turns the
            // null from ?. into false.
            return Fragment?.IsDisposed == false;
        }

        public void ChangeVisibilityForUnlinkedNodes(bool display)
        {
            if (!IsObjectValid())
            {
                return;
            }
            _shouldDisplayNonLinked = display;
            // Deferred query: each Contains call below walks Fragment.Reference again through
            // GetImageNodeLinks.
            var links = GetImageNodeLinks().Select(x => x.NodeId);
            foreach (var node in Fragment.Reference)
            {
                // Reference nodes without a link take the display value and are marked changed; no
                // change block is opened here.
                if (node is ReferenceNode3D node3 && !links.Contains((uint)node3.ObjectId))
                {
                    node3.VisibleInScene = _shouldDisplayNonLinked;
                    node3.MarkChanged();
                }
            }
        }

        public ObjectArray GetObjects(IEnumerable<uint> nodeIds)
        {
            var list = new List<ModelObject>();
            foreach (var node in Fragment.Reference)
            {
                if (node is ReferenceNode3D node3 && nodeIds.Contains((uint)node3.ObjectId))
                {
                    list.Add(node3);
                }
            }

            return new ObjectArray(list);
        }
        #endregion

        /// <summary>
        /// This link stores the fragment, the node id and the node name; path and type are read
        /// lazily from the fragment attribute and cached in this instance until ClearCache.
        /// </summary>
        private class FJFragmentBaseImageLink : IImageNodeLink
        {
            public Fragment3D Fragment { get; }

            public uint NodeId { get; }

            private string _nodeName = "";

            /// <summary>
            /// An empty string means "not cached yet", so a blank result is looked up again on
            /// every call.
            /// </summary>
            private string _cachedImagePath = "";

            private string _cachedType = "";

            
            public FJFragmentBaseImageLink(Fragment3D fragment, uint nodeId, string nodeName)
            {
                Fragment = fragment;
                NodeId = nodeId;
                _nodeName = nodeName;
            }

            public string GetImagePath()
            {
                string resultingPath = _cachedImagePath;
                // The cache is filled only for a relative path, after it is joined with the
                // fragment file's folder: "image": "a.png" with the fragment file in folder D
                // yields D/a.png and is cached, while rooted paths are recomputed on each call.
                if (string.IsNullOrWhiteSpace(resultingPath))
                {
                    string data = Fragment.GetAttributes().GetTextAttribute(_nodeName);
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        // The attribute holds JSON with "image" and "type" keys; FromFragment gives
                        // null for unreadable JSON or a missing key.
                        resultingPath = FragmentNodeAttribute.FromFragment(Fragment, _nodeName).ImagePath;

                        // A null path (unreadable JSON or no "image" key) and a rooted path skip
                        // the join and are returned as read.
                        if (resultingPath != null && !System.IO.Path.IsPathRooted(resultingPath))
                        {
                            System.IO.FileInfo file = new System.IO.FileInfo(Fragment.FullFilePath);
                            resultingPath = System.IO.Path.Combine(file.DirectoryName, resultingPath);
                            _cachedImagePath = resultingPath;
                        }
                    }
                }

                return resultingPath;
            }

            public string GetNodeType()
            {
                string resultingType = _cachedType;
                if (string.IsNullOrWhiteSpace(resultingType))
                {
                    string data = Fragment.GetAttributes().GetTextAttribute(_nodeName);
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        resultingType = FragmentNodeAttribute.FromFragment(Fragment, _nodeName).Type;
                        // Whatever value comes back is cached, but a null or blank type leaves the
                        // cache looking empty, so the next call reads the attribute again.
                        _cachedType = resultingType;
                    }
                }

                return resultingType;
            }

            /// <summary>
            /// Forces the next GetImagePath and GetNodeType calls to read the attribute again; this
            /// method is not part of IImageNodeLink.
            /// </summary>
            public void ClearCache()
            {
                _cachedImagePath = "";
                _cachedType = "";
            }
        }
    }
}
