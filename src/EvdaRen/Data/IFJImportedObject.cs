/*
 * Common contract over document-based and fragment-based imported objects, letting callers query
 * image-linked nodes, change node visibility and fetch model objects by uint node id without
 * knowing which kind wraps the data.
 */
using System.Collections.Generic;
using TFlex.Model;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    public interface IFJImportedObject
    {
        string DisplayName { get; }

        string ObjectId { get; }

        Document Document { get; }

        ModelObject Object { get; }

        IEnumerable<IImageNodeLink> GetImageNodeLinks();

        IEnumerable<IImageNodeLink> GetVisibleNodeLinks();

        void ChangeNodeVibility(IEnumerable<uint> nodeIds, bool visible, bool distinct);

        IImageNodeLink GetImageNodeLink(ModelObject selectedObject);

        ObjectArray GetObjects(IEnumerable<uint> nodeIds);

        bool IsObjectValid();

        void ChangeVisibilityForUnlinkedNodes(bool display);
    }
}
