/*
 * Categories for log entries, with None as the zero default.
 */
namespace Capture96Classes
{
    public enum LogEntryType
    {
        None,
        Information,
        Warning,
        Error,
        ControlCommand,
        MeasurementObject,
        InternalObject
    }
}
