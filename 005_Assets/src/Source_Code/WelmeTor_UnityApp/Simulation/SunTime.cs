using System;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>The date and time of day the sun starts at.</summary>
    [Serializable]
    public class SunTime
    {
        public int year = 2024;
        public int month = 6;
        public int day = 21;
        public int hour = 12;
        public int minute;
        public int second;

        /// <summary>The sky's local date and time (Expanse's DateTimeController.m_timeLocal).</summary>
        public static implicit operator SunTime(Expanse.TimeValue t) =>
            new SunTime { year = t.year, month = t.month, day = t.day, hour = t.hour, minute = t.minute, second = t.second };
    }
}
