// Stand-in for the publisher SDK's NPNotificationTime (a date, or a span for pushes sent after a delay).
namespace NPA
{
    public class NPNotificationTime
    {
        public int Year, Month, Day, Hour, Minute, Second;

        public NPNotificationTime(int year, int month, int day, int hour, int minute, int second)
        {
            Year = year;
            Month = month;
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
        }
    }
}
