/*
 * Defines four marking choices: one number, two numbers horizontally or vertically, or all
 * identical.
 */
namespace Capture96
{
    public enum MarkType
    {
        oneNumbered,
        twoNumbered_horizontally,
        twoNumbered_vertically,
        allTheSame
    }
}
