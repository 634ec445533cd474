namespace WelmeTor.UnityApp.UI
{
    // The months, for the date picker.
    public enum MonthOfYear
    {
        January, February, March, April, May, June, July, August, September, October, November, December
    }
}
