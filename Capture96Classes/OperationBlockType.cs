/*
 * Kinds of operation block; Undefiend is 0 and the rest number upward in order.
 */
namespace Capture96Classes
{
    public enum OperationBlockType
    {
        Undefiend,
        ConnectionAttempt,
        Calibration,
        PlateTransportInit,
        PlateOut,
        PlateIn,
        Measurement_default,
        Measurement_method,
        Calibration_silent
    }
}
