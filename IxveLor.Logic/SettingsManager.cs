/*
 * Holds the emergency-sound setting for the running app. The constructor loads the saved
 * preferences once: a saved IsSoundEnabled wins, and otherwise the shipped ApplicationSettings
 * value applies. Later changes go through SetSoundEnabled, which updates the flag and writes the
 * preferences file under a lock, so concurrent callers save one at a time.
 */
using IxveLor.Client.Config;
using IxveLor.Logic.Models;

namespace IxveLor.Logic
{
    using Microsoft.Extensions.Options;
    using Serilog;

    public class SettingsManager
    {
        private readonly UserPreferencesStore _preferencesStore;

        private readonly object _saveLock = new();

        // Read without the lock; written by SetSoundEnabled under the save lock
        private volatile bool _isSoundEnabled;

        public bool IsSoundEnabled => _isSoundEnabled;

        public SettingsManager(IOptions<ApplicationSettings> applicationSettings,
            UserPreferencesStore preferencesStore)
        {
            _preferencesStore = preferencesStore;

            var preferences = preferencesStore.Load();

            _isSoundEnabled = preferences?.IsSoundEnabled ?? applicationSettings.Value.IsSoundEnabled;

            Log.Information("Emergency sound is {State} ({Source})", _isSoundEnabled ? "on" : "off",
                preferences?.IsSoundEnabled != null ? "user preference" : "shipped default");
        }

        // The save is synchronous and goes to the local application data folder.
        public void SetSoundEnabled(bool enabled)
        {
            lock (_saveLock)
            {
                // Setting the value it already has writes nothing, so repeating the same choice
                // costs no disk access.
                if (_isSoundEnabled == enabled)
                {
                    return;
                }

                _isSoundEnabled = enabled;

                // TrySave's result is not checked, so if the save fails the new value still
                // applies in memory for this session.
                _preferencesStore.TrySave(new UserPreferences { IsSoundEnabled = enabled });
            }
        }
    }
}
