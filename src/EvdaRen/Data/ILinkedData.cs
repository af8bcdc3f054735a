/*
 * Pairs a model object with arbitrary attached data, both read-only.
 */
using TFlex.Model;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    public interface ILinkedData
    {
        ModelObject ModelObject { get; }

        object Data { get; }
    }
}
