/*
 * Tests whether strings parse as int, DateTime or float, and defines the numeric codes of the
 * time-clock states.
 */
using System;

namespace AlreLio
{
    static class Helper
    {
        public static bool IsNumeric(string input)
        {
            int number;
            // Parses with the current culture; null, empty, "1.5" or anything beyond int range
            // returns false.
            return int.TryParse(input, out number);
        }

        public static bool IsDateTime(string input)
        {
            DateTime date;
            return DateTime.TryParse(input, out date);
        }

        public static bool IsFloat(string input)
        {
            float number;
            return float.TryParse(input, out number);
        }

        /// <summary>
        /// Values start at 1, so default(TimeClockStatus) is 0, which names no member.
        /// </summary>
        public enum TimeClockStatus
        {
            Clocked_In = 1,
            Clocked_Out = 2,
            Clocked_In_RestPeriod = 3,
            Clocked_In_Lunch = 4
        }
    }
}
