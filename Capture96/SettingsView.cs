/*
 * Identifies six settings views, each named by its section and then its subsection.
 */
namespace Capture96
{
    public enum SettingsView
    {
        General_General,
        Setup_General,
        Setup_LightCylinders,
        MeasurementSettings_Default,
        MeasurementSettings_Method,
        Log_Entries
    }
}
