/*
 * Declares an empty sealed class that holds no state or behavior.
 */
namespace Zalbemex.DbTools.Plugin.Framework
{
    public sealed class IntrusionBag
    {
        public IntrusionBag()
        { }
    }
}
