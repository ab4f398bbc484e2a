/*
 * Wraps a list of time-off summaries; the list stays null until assigned.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace AlreLio.Models
{
    public class TimeOffSummaryResponse
    {
        public List<TimeOffSummary> TimeOffSummaries { get; set; }

        public TimeOffSummaryResponse() { }
    }
}
