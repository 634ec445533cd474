// Stand-in for Expanse's time value: a local date and time, set from a DateTime.
using System;

namespace Expanse
{
    public class TimeValue
    {
        public int year = 2000, month = 1, day = 1, hour = 12, minute, second;

        public void SetFromDateTime(DateTime t)
        {
            year = t.Year; month = t.Month; day = t.Day; hour = t.Hour; minute = t.Minute; second = t.Second;
        }
    }
}
