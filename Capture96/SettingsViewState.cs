/*
 * Two view states for settings: a light view and a normal view.
 */
namespace Capture96
{
    public enum SettingsViewState
    {
        Light_View,
        Normal_View
    }
}
