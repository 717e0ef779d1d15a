/*
 * Priority levels, with undefined as the zero default value.
 */
namespace Capture96Classes
{
    public enum Priority
    {
        undefined,
        normal,
        high
    }
}
