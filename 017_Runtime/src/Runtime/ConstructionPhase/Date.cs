/*
 * A serializable calendar date stored as year, month and day. It can be built from a DateTime or a
 * vector, and converts to and from whole days since 1970-01-01. Arithmetic and ordering go through
 * DateTime, so invalid fields such as month 0 throw there.
 */
using System;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    [Serializable]
    public struct Date
    {
        public int year;
        public int month;
        public int day;

        public Date(int y, int m, int d)
        {
            year = y;
            month = m;
            day = d;
        }

        public Date(DateTime t) : this(t.Year, t.Month, t.Day)
        {
        }

        public Date(Vector3Int date) : this(date.x, date.y, date.z)
        {
        }

        /// <summary>
        /// Components are truncated toward zero, so (2020.9, 5.7, 3.2) becomes 2020-05-03.
        /// </summary>
        public Date(Vector3 date) : this((int)date.x, (int)date.y, (int)date.z)
        {
        }

        /// <summary>
        /// Gives whole days since 1970-01-01. For example, 1970-01-02 gives 1, 1969-12-31 gives -1,
        /// and 2000-01-01 gives 10957.
        /// </summary>
        public int Timestamps => (int)new DateTime(year, month, day)
            .Subtract(new DateTime(1970, 1, 1))
            .TotalDays;

        public static Date FromTimestamps(int timestamps)
        {
            return new Date(new DateTime(1970, 1, 1)
                .AddDays(timestamps));
        }

        /// <summary>
        /// Equality through Equals and GetHashCode goes via Timestamps and so throws for invalid
        /// fields. The == operator compares fields directly and never throws.
        /// </summary>
        public bool Equals(Date other)
        {
            return Timestamps == other.Timestamps;
        }

        public override bool Equals(object obj)
        {
            if (obj is Date date)
            {
                return Equals(date);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Timestamps.GetHashCode();
        }

        public Date AddDays(int days)
        {
            return new Date(new DateTime(year, month, day).AddDays(days));
        }

        /// <summary>
        /// DateTime clamps the day. For example, 2021-01-31 plus one month gives 2021-02-28.
        /// </summary>
        public Date AddMonths(int months)
        {
            return new Date(new DateTime(year, month, day).AddMonths(months));
        }

        public Date AddYears(int years)
        {
            return new Date(new DateTime(year, month, day).AddYears(years));
        }

        /// <summary>
        /// Unity's integer Range excludes the maximum, so years run from 1970 to 2019, months from
        /// 1 to 11, and days from 1 to 27. Every result is a valid date.
        /// </summary>
        public static Date Random()
        {
            return new Date(
                UnityEngine.Random.Range(1970, 2020),
                UnityEngine.Random.Range(1, 12),
                UnityEngine.Random.Range(1, 28));
        }

        /// <summary>
        /// Start is always strictly before end. Equal draws are separated by pushing the end one
        /// day later.
        /// </summary>
        public static void RandomStartAndEnd(out Date start, out Date end)
        {
            Date d1 = Random();
            Date d2 = Random();
            if (d1 < d2)
            {
                start = d1;
                end = d2;
            }
            else if (d1 == d2)
            {
                start = d1;
                end = d2.AddDays(1);
            }
            else
            {
                start = d2;
                end = d1;
            }
        }

        #region Equals

        public static bool operator ==(Date a, Date b)
        {
            return a.year == b.year
                && a.month == b.month
                && a.day == b.day;
        }

        public static bool operator !=(Date a, Date b)
        {
            return !(a == b);
        }

        #endregion

        #region Compare

        public static bool operator <(Date a, Date b)
        {
            return new DateTime(a.year, a.month, a.day) <
                new DateTime(b.year, b.month, b.day);
        }

        public static bool operator >(Date a, Date b)
        {
            return new DateTime(a.year, a.month, a.day) >
                new DateTime(b.year, b.month, b.day);
        }

        #endregion
    }
}
