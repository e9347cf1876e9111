/*
 * Carries the updated settings object to handlers of a settings-changed event.
 */
using System;

namespace SyveTor.Services.Settings;

public class SettingsChangedEventArgs : EventArgs
{
    public SettingsChangedEventArgs(object settings)
    {
        Settings = settings;
    }

    public object Settings { get; }
}
