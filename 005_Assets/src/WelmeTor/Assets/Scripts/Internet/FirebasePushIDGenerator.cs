using System;
using System.Text;

namespace WelmeTor.UnityApp
{
    // Firebase-style push ids: 8 characters of the time in milliseconds, then 12 random characters (incremented
    // instead when two ids fall in the same millisecond), so ids sort by creation time.
    public static class FirebasePushIDGenerator
    {
        private const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        private static readonly Random Random = new Random();
        private static readonly int[] LastRandChars = new int[12];
        private static long _lastPushTime;
        private static readonly object Lock = new object();

        public static string GeneratePushID()
        {
            lock (Lock)
            {
                var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var duplicateTime = now == _lastPushTime;
                _lastPushTime = now;
                var timeStampChars = new char[8];
                for (var i = 7; i >= 0; i--)
                {
                    timeStampChars[i] = PushChars[(int)(now % 64)];
                    now /= 64;
                }
                var id = new StringBuilder(20).Append(timeStampChars);
                if (!duplicateTime)
                {
                    for (var i = 0; i < 12; i++) LastRandChars[i] = Random.Next(64);
                }
                else
                {
                    var i = 11;
                    for (; i >= 0 && LastRandChars[i] == 63; i--) LastRandChars[i] = 0;
                    if (i >= 0) LastRandChars[i]++;
                }
                for (var i = 0; i < 12; i++) id.Append(PushChars[LastRandChars[i]]);
                return id.ToString();
            }
        }
    }
}
