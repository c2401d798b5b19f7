/*
 * Carries one flag per preferences category, so listeners can react only to the categories that
 * changed.
 */
using System;

namespace Ralralin.Pref
{
    /// <summary>
    /// Tells which categories of the preferences changed.
    /// </summary>
    public class PreferencesChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Any combination of flags can be set, including all or none.
        /// </summary>
        public PreferencesChangedEventArgs(bool generalities, bool capture, bool play, bool measures)
        {
            GeneralitiesPrefChanged = generalities;
            CapturePrefChanged = capture;
            PlayPrefChanged = play;
            MeasuresPrefChanged = measures;
        }

        public bool GeneralitiesPrefChanged { get; private set; }
        public bool CapturePrefChanged { get; private set; }
        public bool PlayPrefChanged { get; private set; }
        public bool MeasuresPrefChanged { get; private set; }
    }
}
