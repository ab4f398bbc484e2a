using System;
using System.Collections.Generic;

namespace AlreLio.Models
{
    /// <summary>
    /// A day on which time off may not be requested.
    /// </summary>
    public class BlackoutDate
    {
        public DateTime Date { get; set; }
    }

    public class BlackoutDateResponse
    {
        public List<BlackoutDate> BlackoutDates { get; set; }
    }
}
