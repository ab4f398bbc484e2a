// Stand-in for the company's HR web API: the time clock (api/TimeClock). Punches open and close at
// this server's clock; timecards are the pay periods with the hours of their punches; each period
// has its clock details and comments, and is submitted once for good.
using System.Text.Json;

namespace ApiServer
{
    public static class TimeClockEndpoints
    {
        /// <summary>Body of UpdateTimeClock, as the app's PunchRequest.</summary>
        public class PunchRequest
        {
            public int CompanyID { get; set; }
            public int PersonID { get; set; }
            public DateTime ClockIn { get; set; }
            public bool UseServerTime { get; set; }
            public int ProjectCodeID { get; set; }
            public int ModifiedByID { get; set; }
            public string EntryNote { get; set; }
            public int CostCenter1ID { get; set; }
            public int CostCenter2ID { get; set; }
            public int CostCenter3ID { get; set; }
            public int CostCenter4ID { get; set; }
            public int CostCenter5ID { get; set; }
            public int ProjectType { get; set; }
        }

        /// <summary>Body of GetTimecards, as the app's TimecardRequest.</summary>
        public class TimecardRequest
        {
            public int CompanyID { get; set; }
            public int PersonID { get; set; }
            public int Year { get; set; }
            public int PayScheduleMasterID { get; set; }
        }

        /// <summary>The person's rules with the clock's state and the codes they may punch to.</summary>
        public class TimeAndAttendanceInfo : TimeClockRules
        {
            public int TimeClockStatus { get; set; }
            public DateTime? LastPunch { get; set; }
            public List<string> IPAddresses { get; set; }
            public Dictionary<int, string> ProjectCodes { get; set; }
            public Dictionary<int, string> CostCenter1Codes { get; set; }
            public Dictionary<int, string> CostCenter2Codes { get; set; }
            public Dictionary<int, string> CostCenter3Codes { get; set; }
            public Dictionary<int, string> CostCenter4Codes { get; set; }
            public Dictionary<int, string> CostCenter5Codes { get; set; }
            public int ProjectCode_ID { get; set; }
            public int CostCenter1_ID { get; set; }
            public int CostCenter2_ID { get; set; }
            public int CostCenter3_ID { get; set; }
            public int CostCenter4_ID { get; set; }
            public int CostCenter5_ID { get; set; }
            public string CostCenter1_Name { get; set; }
            public string CostCenter2_Name { get; set; }
            public string CostCenter3_Name { get; set; }
            public string CostCenter4_Name { get; set; }
            public string CostCenter5_Name { get; set; }
        }

        public static void Map(WebApplication app, HrData data)
        {
            var json = ApiServerHost.Configure(new JsonSerializerOptions());

            app.MapGet("api/TimeClock/GetTimeAndAttendanceInfo", (HttpRequest request) =>
            {
                lock (data.Sync)
                {
                    var person = data.Person(request.Int("PersonID"));
                    if (person == null)
                        return Results.NotFound();
                    var rules = person.TimeClock ?? new TimeClockRules();
                    var info = JsonSerializer.Deserialize<TimeAndAttendanceInfo>(JsonSerializer.Serialize(rules, json), json);
                    var punches = data.Punches.Where(p => p.PersonID == person.PersonID).ToList();
                    var open = punches.LastOrDefault(p => p.ClockOut == null);

                    // 1 clocked in, 2 clocked out, 3 on break, 4 at lunch.
                    info.TimeClockStatus = open == null ? 2 : open.ProjectType == ProjectTypes.Break ? 3 : open.ProjectType == ProjectTypes.Lunch ? 4 : 1;
                    info.LastPunch = punches.Count > 0 ? punches.Max(p => p.ClockOut ?? p.ClockIn) : null;
                    info.IPAddresses = data.Company.IPAddresses;
                    info.ProjectCodes = new Dictionary<int, string> { [0] = "Select Project" };
                    foreach (var code in data.ProjectCodes)
                        info.ProjectCodes[code.Key] = code.Value;

                    // Clocked in: the codes of the open punch; otherwise the defaults, which the
                    // page shows for the next punch. With configuration 1 each level lists the
                    // children of the level above's choice.
                    int[] chosen = (info.TimeClockStatus == 1 ? open.CostCenterIDs : null) ?? new[] { rules.DefaultCostCenter1_ID, rules.DefaultCostCenter2_ID, rules.DefaultCostCenter3_ID, rules.DefaultCostCenter4_ID, rules.DefaultCostCenter5_ID };
                    var levels = new Dictionary<int, string>[5];
                    for (int level = 1; level <= 5; level++)
                        levels[level - 1] = rules.CostCenterConfiguration_ID switch
                        {
                            1 => LookupEndpoints.CostCenters(data, level, level == 1 ? 0 : chosen[level - 2], person),
                            2 => LookupEndpoints.CostCenters(data, level, null, person),
                            _ => LookupEndpoints.CostCenters(data, level, null, null),
                        };
                    (info.CostCenter1Codes, info.CostCenter2Codes, info.CostCenter3Codes, info.CostCenter4Codes, info.CostCenter5Codes) = (levels[0], levels[1], levels[2], levels[3], levels[4]);
                    if (info.TimeClockStatus == 1)
                        (info.ProjectCode_ID, info.CostCenter1_ID, info.CostCenter2_ID, info.CostCenter3_ID, info.CostCenter4_ID, info.CostCenter5_ID) =
                            (open.ProjectCodeID, chosen[0], chosen[1], chosen[2], chosen[3], chosen[4]);
                    (info.CostCenter1_Name, info.CostCenter2_Name, info.CostCenter3_Name, info.CostCenter4_Name, info.CostCenter5_Name) =
                        (LookupEndpoints.LevelName(data, 1), LookupEndpoints.LevelName(data, 2), LookupEndpoints.LevelName(data, 3), LookupEndpoints.LevelName(data, 4), LookupEndpoints.LevelName(data, 5));
                    return Results.Ok(info);
                }
            });

            app.MapGet("api/TimeClock/ClockOut", (HttpRequest request) =>
            {
                lock (data.Sync)
                {
                    var open = data.Punches.LastOrDefault(p => p.PersonID == request.Int("PersonID") && p.ClockOut == null);
                    if (open == null)
                        return Results.BadRequest(new { Message = "Not clocked in." });
                    open.ClockOut = DateTime.Now;
                    return Results.NoContent();
                }
            });

            // Closes any open punch and opens one of the given type: 1 work, 2 lunch, 3 break.
            app.MapPost("api/TimeClock/UpdateTimeClock", (PunchRequest punch) =>
            {
                if (punch.ProjectType < ProjectTypes.Work || punch.ProjectType > ProjectTypes.Break)
                    return Results.BadRequest(new { Message = $"Unknown ProjectType {punch.ProjectType}." });
                lock (data.Sync)
                {
                    if (data.Person(punch.PersonID) == null)
                        return Results.NotFound();
                    var now = DateTime.Now;
                    foreach (var open in data.Punches.Where(p => p.PersonID == punch.PersonID && p.ClockOut == null))
                        open.ClockOut = now;
                    data.Punches.Add(new Punch
                    {
                        ID = data.Punches.Count + 1, PersonID = punch.PersonID, ProjectType = punch.ProjectType,
                        ClockIn = punch.UseServerTime ? now : punch.ClockIn, ProjectCodeID = punch.ProjectCodeID, EntryNote = punch.EntryNote,
                        CostCenterIDs = new[] { punch.CostCenter1ID, punch.CostCenter2ID, punch.CostCenter3ID, punch.CostCenter4ID, punch.CostCenter5ID },
                    });
                    return Results.NoContent();
                }
            });

            // The person's pay periods of that schedule that touch the year, newest first.
            app.MapPost("api/TimeClock/GetTimecards", (TimecardRequest filter) =>
            {
                lock (data.Sync)
                {
                    var person = data.Person(filter.PersonID);
                    if (person == null || person.PayScheduleID != filter.PayScheduleMasterID)
                        return Results.Ok(new object[0]);
                    var manager = data.Person(person.ManagerID);
                    return Results.Ok(data.Periods(person).Where(p => p.Start.Year == filter.Year || p.End.Year == filter.Year).Reverse().Select(period =>
                    {
                        var hours = data.Hours(person.PersonID, period.Start, period.End);
                        data.Submissions.TryGetValue((person.PersonID, period.Start), out var submission);
                        return new
                        {
                            RecordIndex = period.Index, PayPeriod = period.Index.ToString(), person.PersonID, Firstname = person.FirstName,
                            Lastname = person.LastName, person.FullName, person.EmployeeID, PTOManagerID = person.ManagerID.ToString(),
                            Manager = manager?.FullName, ManagerFirstName = manager?.FirstName, ManagerLastName = manager?.LastName,
                            StartDate = period.Start.ToString("MM/dd/yyyy"), EndDate = period.End.ToString("MM/dd/yyyy"), PayRange = period.Range,
                            RegHours = hours.Regular, OTHours = hours.Overtime, DTHours = 0.0, PaidTimeOffHours = hours.TimeOff, TimeOffHours = hours.TimeOff,
                            Submitted = submission != null, SubmittedDate = submission?.SubmittedDate.ToString("MM/dd/yyyy"), submission?.SubmittedBy,
                            Approved = submission?.ApprovedDate != null, ApprovedDate = submission?.ApprovedDate?.ToString("MM/dd/yyyy"), submission?.ApprovedBy,
                            MissingPunchesCount = data.Punches.Count(p => p.PersonID == person.PersonID && p.ClockOut == null && p.ClockIn >= period.Start && p.ClockIn < period.End.AddDays(1) && p.ClockIn < data.Today),
                            CommentsCount = data.Comments.Count(c => c.PersonID == person.PersonID && c.CreatedDate.Date >= period.Start && c.CreatedDate.Date <= period.End),
                        };
                    }).ToList());
                }
            });

            app.MapGet("api/TimeClock/GetHoursByPerson", (HttpRequest request) =>
            {
                DateTime start = request.Date("StartDate").Date, end = request.Date("EndDate").Date;
                lock (data.Sync)
                {
                    return Results.Ok(data.Punches.Where(p => p.PersonID == request.Int("PersonID") && p.ClockIn.Date >= start && p.ClockIn.Date <= end)
                        .OrderBy(p => p.ClockIn).Select(p => new
                        {
                            p.ClockIn, p.ClockOut,
                            PunchType = p.ProjectType == ProjectTypes.Lunch ? "Lunch" : p.ProjectType == ProjectTypes.Break ? "Break" : "Work",
                            ProjectCode = data.ProjectCodes.GetValueOrDefault(p.ProjectCodeID, ""),
                            Hours = p.ClockOut == null ? 0 : Math.Round((p.ClockOut.Value - p.ClockIn).TotalHours, 2),
                        }).ToList());
                }
            });

            app.MapGet("api/TimeClock/GetCommentsByPerson", (HttpRequest request) =>
            {
                DateTime start = request.Date("StartDate").Date, end = request.Date("EndDate").Date;
                lock (data.Sync)
                {
                    return Results.Ok(data.Comments.Where(c => c.PersonID == request.Int("PersonID") && c.CreatedDate.Date >= start && c.CreatedDate.Date <= end)
                        .OrderBy(c => c.CreatedDate).ToList());
                }
            });

            app.MapGet("api/TimeClock/GetTimeClockCommentByID", (HttpRequest request) =>
            {
                lock (data.Sync)
                {
                    var comment = data.Comments.FirstOrDefault(c => c.TimeclockCommentID == request.Int("TimeClockCommentID"));
                    return comment == null ? Results.NotFound() : Results.Ok(comment);
                }
            });

            // ID 0 adds a comment; another ID changes that comment of the person.
            app.MapGet("api/TimeClock/UpdateTimeClockComment", (HttpRequest request) =>
            {
                string text = request.Text("Comment").Trim();
                DateTime date = request.Date("CreatedDate").Date;
                if (text.Length == 0)
                    return Results.BadRequest(new { Message = "A comment is required." });
                lock (data.Sync)
                {
                    int id = request.Int("TimeClockCommentID"), personID = request.Int("PersonID");
                    if (id == 0)
                    {
                        if (data.Person(personID) == null)
                            return Results.NotFound();
                        data.Comments.Add(new TimecardComment { TimeclockCommentID = data.Comments.Select(c => c.TimeclockCommentID).DefaultIfEmpty().Max() + 1, PersonID = personID, Comment = text, CreatedDate = date });
                        return Results.NoContent();
                    }
                    var comment = data.Comments.FirstOrDefault(c => c.TimeclockCommentID == id && c.PersonID == personID);
                    if (comment == null)
                        return Results.NotFound();
                    (comment.Comment, comment.CreatedDate) = (text, date);
                    return Results.NoContent();
                }
            });

            app.MapGet("api/TimeClock/DeleteTimeClockComment", (HttpRequest request) =>
            {
                lock (data.Sync)
                {
                    int removed = data.Comments.RemoveAll(c => c.TimeclockCommentID == request.Int("TimeClockCommentID") && c.PersonID == request.Int("PersonID"));
                    return removed == 0 ? Results.NotFound() : Results.NoContent();
                }
            });

            app.MapGet("api/TimeClock/SubmitTimesheet", (HttpRequest request) =>
            {
                DateTime start = request.Date("PayPeriodStartDate").Date;
                lock (data.Sync)
                {
                    var person = data.Person(request.Int("PersonID"));
                    if (person == null || !data.Periods(person).Any(p => p.Start == start))
                        return Results.BadRequest(new { Message = $"No pay period starts on {start:MM/dd/yyyy}." });
                    var approver = data.Person(request.Int("ApprovedByID"));
                    data.Submissions[(person.PersonID, start)] = new Submission
                    {
                        SubmittedDate = DateTime.Now, SubmittedBy = data.Person(request.Int("SubmittedByID"))?.FullName,
                        ApprovedDate = approver == null ? null : DateTime.Now, ApprovedBy = approver?.FullName,
                    };
                    return Results.NoContent();
                }
            });
        }
    }
}
