/*
 * Wraps a whole T-FLEX document as an imported object, in which image-linked nodes are the Node3D
 * objects that carry an "fj-image-path" text attribute. Each query walks all 3D nodes of the
 * document again through Document3D.GetNodes3D, so results follow the current model and link
 * objects are rebuilt on every call. Visibility changes either join a change block that is already
 * open or open and close their own. Object is always null here, unlike the fragment-based variant,
 * and both identity and display name come from the document file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TFlex.Model;
using TFlex.Model.Model3D;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    class FJDocumentBasedImportedObject : IFJImportedObject
    {

        public Document Document { get; private set; }

        public ModelObject Object => null;

        public string ObjectId => Document?.FileName;

        public string DisplayName => Document?.FileName;


        #region Методы-хелперы

        /// <summary>
        /// Holds the last value passed to ChangeVisibilityForUnlinkedNodes; it starts as true and
        /// is read only inside that method.
        /// </summary>
        private bool _shouldDisplayNonLinked = true;

        public FJDocumentBasedImportedObject(Document document)
        {
            Document = document;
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
            // A change block is opened only when none is active, so a call nested in the caller's
            // BeginChanges joins that transaction, and only the code that opened a block ends it.
            bool workInTransaction = false;
            if (!Document.IsChanging())
            {
                Document.BeginChanges("Knoten sichtbarkeit");
                workInTransaction = true;
            }

            foreach (Node3D node in Document3D.GetNodes3D(Document))
            {
                // With distinct true, every unlisted node gets the opposite state: nodeIds {5}
                // with visible false hides node 5 and shows all the others; with distinct false,
                // the others keep their state.
                if (nodeIds.Contains((uint)node.ObjectId))
                {
                    node.VisibleInScene = visible;
                }
                else if (distinct)
                {
                    node.VisibleInScene = !visible;
                }
            }

            if (workInTransaction)
            {
                Document.EndChanges();
            }

            
        }

        public IEnumerable<IImageNodeLink> GetImageNodeLinks()
        {
            if (!IsObjectValid())
            {
                return Enumerable.Empty<IImageNodeLink>();
            }
            var output = new List<IImageNodeLink>();
            foreach (Node3D node in Document3D.GetNodes3D(Document))
            {
                // Only nodes that pass the factory's fj-image-path test become links; all other
                // nodes are skipped.
                if (FJImportedObjectFactory.IsFJImportedObject(node))
                {
                    output.Add(new FJDocumentBaseImageLink(node));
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
            foreach (Node3D node in Document3D.GetNodes3D(Document))
            {
                if (FJImportedObjectFactory.IsFJImportedObject(node) && node.VisibleInScene)
                {
                    output.Add(new FJDocumentBaseImageLink(node));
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
            if (selectedObject is Node3D node && FJImportedObjectFactory.IsFJImportedObject(node))
            {
                output = new FJDocumentBaseImageLink(node);
            }
            return output;
        }

        public bool IsObjectValid()
        {
           return Document != null;
        }

        public void ChangeVisibilityForUnlinkedNodes(bool display)
        {
            if (!IsObjectValid())
            {
                return;
            }
            _shouldDisplayNonLinked = display;
            // links is a deferred LINQ query, so each Contains call in the loop below evaluates
            // GetImageNodeLinks again.
            var links = GetImageNodeLinks().Select(x => x.NodeId);
            foreach (Node3D node in Document3D.GetNodes3D(Document))
            {
                // Only nodes without an image link are shown or hidden, and each changed node is
                // marked with MarkChanged; unlike ChangeNodeVibility, this method opens no change
                // block.
                if (!links.Contains((uint)node.ObjectId))
                {
                    node.VisibleInScene = _shouldDisplayNonLinked;
                    node.MarkChanged();
                }
            }
        }

        public ObjectArray GetObjects(IEnumerable<uint> nodeIds)
        {
            var list = new List<ModelObject>();
            // Node ids are compared after casting ObjectId to uint, the same form
            // IImageNodeLink.NodeId uses.
            foreach (Node3D node in Document3D.GetNodes3D(Document))
            {
                if (nodeIds.Contains((uint)node.ObjectId))
                {
                    list.Add(node);
                }
            }

            return new ObjectArray(list);
        }

        #endregion

        /// <summary>
        /// This link reads its data straight from the node's attributes on every call, with no
        /// caching.
        /// </summary>
        private class FJDocumentBaseImageLink : IImageNodeLink
        {
            public Node3D Node { get; }

            public uint NodeId => (uint)Node.ObjectId;

            public FJDocumentBaseImageLink(Node3D node)
            {
                Node = node;
            }

            public string GetImagePath()
            {
                string path = Node.GetAttributes().GetTextAttribute("fj-image-path");
                // A relative value such as "img/a.png" in a document stored in folder D becomes
                // D/img/a.png; rooted, blank or missing values are returned unchanged.
                if (!string.IsNullOrWhiteSpace(path) && !System.IO.Path.IsPathRooted(path))
                {
                    // значит, будет относительный путь, если не хотим проблем, то дописываем директорию
                    System.IO.FileInfo file = new System.IO.FileInfo(Node.Document.FilePath);
                    path = System.IO.Path.Combine(file.DirectoryName, path);
                }

                return path;
            }

            public string GetNodeType()
            {
                // The type is the fj-image-type attribute text exactly as stored.
                return Node.GetAttributes().GetTextAttribute("fj-image-type");
            }
        }
    }
}
