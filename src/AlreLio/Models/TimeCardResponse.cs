/*
 * Wraps the list of TimeCard records the API returns, under Timecards.
 */
using System.Collections.Generic;

namespace AlreLio.Models
{
    public class TimeCardResponse
    {
        public List<TimeCard> Timecards { get; set; }
    }
}
