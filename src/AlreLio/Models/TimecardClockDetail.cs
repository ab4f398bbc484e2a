using System;
using System.Collections.Generic;

namespace AlreLio.Models
{
    /// <summary>
    /// One punch of a timecard period: when it opened and closed, what kind it was and its hours.
    /// </summary>
    public class TimecardClockDetail
    {
        public DateTime ClockIn { get; set; }
        public DateTime? ClockOut { get; set; }
        public string PunchType { get; set; }
        public string ProjectCode { get; set; }
        public double Hours { get; set; }
    }

    public class TimecardClockDetailResponse
    {
        public List<TimecardClockDetail> TimecardClockDetails { get; set; }
    }
}
