/*
 * Declares an enum with no named values, only the default zero.
 */
namespace Shared
{
    public enum DockLocation
    {
    }
}
