/*
 * Decides whether a fragment, document or node carries the import markers and wraps it in the
 * matching IFJImportedObject. Fragments and documents are marked by the integer attribute
 * FJImportedObject.FRAGMENT_ATTRIBUTE_KEY equal to 1, and nodes by an fj-image-path text
 * attribute. Fragments become fragment-based wrappers, and every other marked model object is
 * wrapped through its owning document.
 */
using TFlex.Model;
using TFlex.Model.Model3D;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    /// <summary>
    /// Фабрика для формирования интерфейсов, чтобы камеры одинаково вели себя в случае отличающейся реализации
    /// </summary>
    public static class FJImportedObjectFactory
    {
        public static bool TryParseFragmentAsFJImportedObject(Fragment3D fragment, out IFJImportedObject @object)
        {
            @object = null;
            bool applicable = false;
            if (IsFJImportedObject(fragment))
            {
                applicable = true;

                @object = FromObject(fragment);
            }
            return applicable;
        }

        public static bool TryParseObjectAsFJImported(ModelObject modelObject, out IFJImportedObject @object)
        {
            @object = null;
            bool applicable = false;
            if (IsFJImportedObject(modelObject))
            {
                applicable = true;

                @object = FromObject(modelObject);
            }
            return applicable;
        }

        public static bool IsFJImportedObject(object @object)
        {
            if (@object is Fragment3D fragment)
            {
                return fragment.GetAttributes().GetIntAttribute(FJImportedObject.FRAGMENT_ATTRIBUTE_KEY) == 1;
            }
            if (@object is Document document)
            {
                return document.GetAttributes().GetIntAttribute(FJImportedObject.FRAGMENT_ATTRIBUTE_KEY) == 1;
            }
            
            // A node passes whenever GetTextAttributeIfExist returns non-null, with no check of
            // the text itself, unlike the == 1 tests above.
            if (@object is Node3D node && node.GetAttributes().GetTextAttributeIfExist("fj-image-path") != null)
            {
                return true;
            }
            
            return false;
        } 

        public static IFJImportedObject FromObject(ModelObject modelObject)
        {
            if (IsFJImportedObject(modelObject))
            {
                if (modelObject is Fragment3D fragment)
                {
                    return new FJFragmentBasedImportedObject(fragment);
                }
                else
                {
                    // A marked Node3D yields a wrapper for its owning document rather than for the
                    // node itself.
                    return new FJDocumentBasedImportedObject(modelObject.Document);
                }
            }
            return null;
        }
    }
}
