/*
 * Provides an internal static Initialize method; calling it does no work.
 */
namespace Startup
{
    internal class StartupHelper
    {
        internal static void Initialize()
        {
        }
    }
}
