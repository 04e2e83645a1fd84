using System;
using System.Globalization;

namespace SharedKernel.Global.Helper
{
    public static class DateUtilities
    {
        /// <summary>The Hijri date as yyyy/MM/dd, moved by adjustment days (-2 to 2).</summary>
        public static string ConvertDateToHijri(DateTime date, int adjustment)
        {
            var calendar = new HijriCalendar { HijriAdjustment = adjustment };
            return $"{calendar.GetYear(date):0000}/{calendar.GetMonth(date):00}/{calendar.GetDayOfMonth(date):00}";
        }
    }
}
