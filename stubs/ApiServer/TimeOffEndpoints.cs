// Stand-in for the company's HR web API: time off (api/TimeOff, api/v2/TimeOff). Blackout dates,
// balances per type and year, and requests, which are checked against blackout dates, balances and
// the days already requested before they are stored; the balances follow the stored requests.
namespace ApiServer
{
    public static class TimeOffEndpoints
    {
        /// <summary>Error codes of the v2 envelope's timeOffErrorCode.</summary>
        public const int BlackoutDate = 1, NotEnoughBalance = 2, AlreadyRequested = 3;

        public static void Map(WebApplication app, HrData data)
        {
            app.MapGet("api/TimeOff/GetBlackoutDatesByDateRange", (HttpRequest request) =>
            {
                DateTime start = request.Date("StartDate").Date, end = request.Date("EndDate").Date;
                lock (data.Sync)
                    return Results.Ok(data.Blackouts.Where(d => d >= start && d <= end).OrderBy(d => d).Select(d => new { Date = d }).ToList());
            });

            app.MapGet("api/TimeOff/GetTimeOffSummary", (HttpRequest request) =>
            {
                lock (data.Sync)
                    return Results.Ok(data.TimeOffTypes.Select(t => data.Summary(request.Int("PersonID"), t.ID, request.Int("Year"))).Where(s => s != null).ToList());
            });

            app.MapGet("api/TimeOff/GetTimeOffRequests", (HttpRequest request) =>
            {
                lock (data.Sync)
                {
                    int personID = request.Int("PersonID"), year = request.Int("Year");
                    var requests = data.Requests.Where(r => r.PersonID == personID && r.RequestDate.Year == year).OrderBy(r => r.RequestDate).ToList();
                    foreach (var r in requests)
                        r.Balance = data.Summary(personID, r.PTOTypeID, year)?.Remaining ?? 0;
                    return Results.Ok(requests);
                }
            });

            // The requests are stored as pending, and only when every one of them passes.
            app.MapPost("api/v2/TimeOff/UpdateTimeOffRequest", (List<TimeOffRequest> requests) =>
            {
                lock (data.Sync)
                {
                    var errors = new List<object>();
                    var messages = new List<string>();
                    int code = 0;
                    void Refuse(int errorCode, TimeOffRequest about, string message, IEnumerable<DateTime> dates)
                    {
                        code = code == 0 ? errorCode : code;
                        messages.Add(message);
                        errors.Add(new { code = errorCode, ptoType = about.PTOType, ptoTypeId = about.PTOTypeID, message, dates = dates.Select(d => d.ToString("yyyy-MM-dd")).ToList() });
                    }

                    foreach (var r in requests)
                        r.RequestDate = r.RequestDate.Date;
                    foreach (var r in requests.Where(r => data.Blackouts.Contains(r.RequestDate)))
                        Refuse(BlackoutDate, r, $"{r.RequestDate:MM/dd/yyyy} is a blackout date.", new[] { r.RequestDate });
                    foreach (var r in requests.Where((r, i) => requests.Take(i).Any(o => o.PersonID == r.PersonID && o.RequestDate == r.RequestDate)
                        || data.Requests.Any(o => o.PersonID == r.PersonID && o.RequestDate == r.RequestDate && o.PTORequestStatus != RequestStatus.Denied)))
                        Refuse(AlreadyRequested, r, $"Time off is already requested for {r.RequestDate:MM/dd/yyyy}.", new[] { r.RequestDate });
                    foreach (var group in requests.GroupBy(r => (r.PersonID, r.PTOTypeID, r.RequestDate.Year)))
                    {
                        float remaining = data.Summary(group.Key.PersonID, group.Key.PTOTypeID, group.Key.Year)?.Remaining ?? 0;
                        float wanted = group.Sum(r => r.Units);
                        if (wanted > remaining)
                            Refuse(NotEnoughBalance, group.First(), $"Not enough {group.First().PTOType} balance in {group.Key.Year}: {wanted} units requested, {remaining} remaining.", group.Select(r => r.RequestDate));
                    }
                    if (errors.Count > 0)
                        return Results.Json(new { httpStatusCode = 400, timeOffErrorCode = code, message = string.Join("\n", messages), errors }, statusCode: StatusCodes.Status400BadRequest);

                    foreach (var r in requests)
                        data.Requests.Add(new TimeOffRequest
                        {
                            PTORequestID = data.Requests.Select(o => o.PTORequestID).DefaultIfEmpty().Max() + 1, PersonID = r.PersonID, CompanyID = r.CompanyID,
                            FullName = data.Person(r.PersonID)?.FullName, RequestDate = r.RequestDate, PTOTypeID = r.PTOTypeID, Units = r.Units, Comment = r.Comment ?? "",
                            PTOType = data.TimeOffTypes.FirstOrDefault(t => t.ID == r.PTOTypeID)?.Name ?? r.PTOType, PTORequestStatus = RequestStatus.Pending,
                            DateRequested = DateTime.Today, ModifiedByID = r.ModifiedByID, ModifiedBy = data.Person(r.ModifiedByID)?.FullName,
                        });
                    return Results.Json(new { httpStatusCode = 200, timeOffErrorCode = 0, message = $"{requests.Count} time-off request(s) submitted.", errors = new object[0] });
                }
            });
        }
    }
}
