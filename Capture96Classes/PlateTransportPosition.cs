/*
 * Known positions of the plate transport; Unknown is the zero default.
 */
namespace Capture96Classes
{
    public enum PlateTransportPosition
    {
        Unknown,
        In,
        Out
    }
}
