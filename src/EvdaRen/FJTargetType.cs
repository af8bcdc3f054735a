/*
 * Export target selector; None is value 0, so it is the default of an unset field, and EvdaRen is
 * the single other member.
 */
namespace WELBETOR.Plugins.Intergration.EvdaRen
{
    public enum FJTargetType
    {
        None,
        EvdaRen
    }
}
