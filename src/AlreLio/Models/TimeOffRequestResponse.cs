/*
 * Wraps a list of TimeOffRequest objects as a response body.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlreLio.Models
{
    public class TimeOffRequestResponse
    {
        public List<TimeOffRequest> TimeOffRequests { get; set; }
    }
}
