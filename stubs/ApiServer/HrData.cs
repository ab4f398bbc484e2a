// Stand-in for the HR database behind the company's web API: the seed file (seed.json) read into
// memory, dated rows built from it relative to the day the server starts, and the figures the
// endpoints of several areas share (pay periods, hours, balances). All state lives here, in memory.
using System.Text.Json;

namespace ApiServer
{
    public class HrData
    {
        // Seed
        public Company Company { get; set; }
        public List<Client> Clients { get; set; }
        public Dictionary<int, string> Departments { get; set; }
        public Dictionary<int, string> Positions { get; set; }
        public Dictionary<int, string> ProjectCodes { get; set; }
        public List<CostCenter> CostCenters { get; set; }
        public List<PaySchedule> PaySchedules { get; set; }
        public List<TimeOffType> TimeOffTypes { get; set; }
        public List<int> BlackoutDays { get; set; }
        public List<Package> Packages { get; set; }
        public Dictionary<string, Dictionary<DayOfWeek, List<Shift>>> WorkWeeks { get; set; }
        public int SubmittedBeforeDays { get; set; }
        public List<Person> People { get; set; }

        // State
        public readonly object Sync = new object();
        public DateTime Today;
        public int FirstYear;
        public DateTime FirstPeriodStart;
        public List<DateTime> Blackouts = new List<DateTime>();
        public List<Punch> Punches = new List<Punch>();
        public List<TimecardComment> Comments = new List<TimecardComment>();
        public List<TimeOffRequest> Requests = new List<TimeOffRequest>();
        public Dictionary<(int PersonID, DateTime Start), Submission> Submissions = new Dictionary<(int, DateTime), Submission>();

        public static HrData Load(string seedFile, DateTime today)
        {
            var data = JsonSerializer.Deserialize<HrData>(File.ReadAllText(seedFile), ApiServerHost.Configure(new JsonSerializerOptions()));
            data.Build(today);
            return data;
        }

        /// <summary>
        /// Dates the seed's rows: pay periods run from the Monday on or before 1 January of last
        /// year; each signed-in person worked their work week every day from then until yesterday,
        /// except on days of time off taken; periods that ended SubmittedBeforeDays ago or earlier
        /// are submitted and approved.
        /// </summary>
        void Build(DateTime today)
        {
            Today = today;
            FirstYear = today.Year - 1;
            var jan1 = new DateTime(FirstYear, 1, 1);
            FirstPeriodStart = jan1.AddDays(-(((int)jan1.DayOfWeek + 6) % 7));
            Blackouts = BlackoutDays.Select(d => today.AddDays(d)).ToList();

            foreach (var person in People)
            {
                foreach (var r in person.TimeOffRequests ?? new List<SeedRequest>())
                    Requests.Add(new TimeOffRequest
                    {
                        PTORequestID = Requests.Count + 1, PersonID = person.PersonID, CompanyID = Company.CompanyID,
                        FullName = person.FullName, RequestDate = r.When.Resolve(today), PTOTypeID = r.PTOTypeID,
                        PTOType = TimeOffTypes.First(t => t.ID == r.PTOTypeID).Name, Units = r.Units, Comment = r.Comment ?? "",
                        PTORequestStatus = r.Status, DateRequested = r.When.Resolve(today).AddDays(-14),
                        ModifiedByID = person.PersonID, ModifiedBy = person.FullName,
                    });
                foreach (var c in person.TimecardComments ?? new List<SeedComment>())
                    Comments.Add(new TimecardComment { TimeclockCommentID = Comments.Count + 1, PersonID = person.PersonID, Comment = c.Comment, CreatedDate = c.When.Resolve(today) });

                if (person.WorkWeek == null)
                    continue;
                var rules = person.TimeClock ?? new TimeClockRules();
                for (var day = FirstPeriodStart; day < today; day = day.AddDays(1))
                {
                    if (!WorkWeeks[person.WorkWeek].TryGetValue(day.DayOfWeek, out var shifts) || TimeOffTaken(person.PersonID, day) > 0)
                        continue;
                    foreach (var shift in shifts)
                        Punches.Add(new Punch
                        {
                            ID = Punches.Count + 1, PersonID = person.PersonID, ProjectType = shift.Type,
                            ClockIn = day + TimeSpan.Parse(shift.In), ClockOut = day + TimeSpan.Parse(shift.Out),
                            ProjectCodeID = rules.DefaultProjectCode_ID,
                            CostCenterIDs = new[] { rules.DefaultCostCenter1_ID, rules.DefaultCostCenter2_ID, rules.DefaultCostCenter3_ID, rules.DefaultCostCenter4_ID, rules.DefaultCostCenter5_ID },
                        });
                }
                foreach (var period in Periods(person).Where(p => p.End < today.AddDays(-SubmittedBeforeDays)))
                {
                    var manager = Person(person.ManagerID);
                    Submissions[(person.PersonID, period.Start)] = new Submission
                    {
                        SubmittedDate = period.End.AddDays(1), SubmittedBy = person.FullName,
                        ApprovedDate = period.End.AddDays(2), ApprovedBy = manager?.FullName,
                    };
                }
            }
        }

        public Person Person(int personID) => People.FirstOrDefault(p => p.PersonID == personID);

        public PaySchedule Schedule(Person person) => PaySchedules.First(s => s.ID == person.PayScheduleID);

        /// <summary>The person's pay periods that have begun, oldest first.</summary>
        public IEnumerable<Period> Periods(Person person)
        {
            int days = Schedule(person).PeriodDays;
            for (int index = 1; FirstPeriodStart.AddDays((index - 1) * days) <= Today; index++)
            {
                var start = FirstPeriodStart.AddDays((index - 1) * days);
                yield return new Period(index, start, start.AddDays(days - 1));
            }
        }

        /// <summary>
        /// Paid hours of the closed punches that began between the two dates (work and break
        /// punches are paid, lunch is not); past 40 in a week they are overtime. Time off is the
        /// approved requests' units on those days.
        /// </summary>
        public Hours Hours(int personID, DateTime start, DateTime end)
        {
            double regular = 0, overtime = 0;
            for (var week = start.Date; week <= end.Date; week = week.AddDays(7))
            {
                var weekEnd = new[] { week.AddDays(7), end.Date.AddDays(1) }.Min();
                double hours = Punches.Where(p => p.PersonID == personID && p.ProjectType != ProjectTypes.Lunch && p.ClockOut != null && p.ClockIn >= week && p.ClockIn < weekEnd)
                    .Sum(p => (p.ClockOut.Value - p.ClockIn).TotalHours);
                regular += Math.Min(hours, 40);
                overtime += Math.Max(hours - 40, 0);
            }
            double timeOff = Requests.Where(r => r.PersonID == personID && r.PTORequestStatus == RequestStatus.Approved && r.RequestDate >= start.Date && r.RequestDate <= end.Date).Sum(r => r.Units);
            return new Hours(Math.Round(regular, 2), Math.Round(overtime, 2), timeOff);
        }

        public double TimeOffTaken(int personID, DateTime day) =>
            Requests.Where(r => r.PersonID == personID && r.RequestDate == day.Date && r.PTORequestStatus == RequestStatus.Approved).Sum(r => r.Units);

        /// <summary>
        /// A type's balance for a year: carried forward, accrued and granted, less what was taken
        /// (approved days gone by) and what is planned (pending, or approved and still to come).
        /// Denied requests count for nothing. Null when the person has no balance of that type.
        /// </summary>
        public TimeOffSummary Summary(int personID, int typeID, int year)
        {
            var balance = Person(personID)?.Balances?.FirstOrDefault(b => b.PTOTypeID == typeID && Today.Year + b.YearOffset == year);
            if (balance == null)
                return null;
            var requests = Requests.Where(r => r.PersonID == personID && r.PTOTypeID == typeID && r.RequestDate.Year == year && r.PTORequestStatus != RequestStatus.Denied).ToList();
            float taken = requests.Where(r => r.PTORequestStatus == RequestStatus.Approved && r.RequestDate < Today).Sum(r => r.Units);
            float planned = requests.Sum(r => r.Units) - taken;
            return new TimeOffSummary
            {
                PTOType = TimeOffTypes.First(t => t.ID == typeID).Name,
                CarriedForward = balance.CarriedForward, Accrued = balance.Accrued, Granted = balance.Granted,
                Taken = taken, Planned = planned,
                Remaining = balance.CarriedForward + balance.Accrued + balance.Granted - taken - planned,
            };
        }
    }

    public record Period(int Index, DateTime Start, DateTime End)
    {
        /// <summary>Pay day is the Friday after the period ends.</summary>
        public DateTime PayDate => End.AddDays(5);
        public string Range => $"{Start:MM/dd/yyyy} - {End:MM/dd/yyyy}";
    }

    public record Hours(double Regular, double Overtime, double TimeOff);

    public static class ProjectTypes
    {
        public const int Work = 1, Lunch = 2, Break = 3;
    }

    public static class RequestStatus
    {
        public const string Pending = "Pending", Approved = "Approved", Denied = "Denied";
    }

    public class Company
    {
        public int CompanyID { get; set; }
        public string Name { get; set; }
        public List<string> IPAddresses { get; set; }
        /// <summary>Names of the cost-center levels 1 to 5.</summary>
        public List<string> CostCenterNames { get; set; }
    }

    public class Client
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }

    public class CostCenter
    {
        public int ID { get; set; }
        public int Level { get; set; }
        public int ParentID { get; set; }
        public string Name { get; set; }
    }

    public class PaySchedule
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int PeriodDays { get; set; }
    }

    public class TimeOffType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
    }

    public class Package
    {
        public int PackageID { get; set; }
        public string PackageName { get; set; }
        public int DefaultBenefitStatement { get; set; }
        public List<Plan> Plans { get; set; }
    }

    /// <summary>A benefit plan of a package, with its monthly costs.</summary>
    public class Plan
    {
        public string Name { get; set; }
        public decimal EmployeeCost { get; set; }
        public decimal EmployerCost { get; set; }
    }

    /// <summary>One stretch of a work day: in and out as "HH:mm", and its punch type.</summary>
    public class Shift
    {
        public string In { get; set; }
        public string Out { get; set; }
        public int Type { get; set; }
    }

    /// <summary>
    /// An employee. Those with a UserName can sign in; the flags are what their menu offers.
    /// </summary>
    public class Person
    {
        public int PersonID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName => $"{FirstName} {LastName}";
        public int DepartmentID { get; set; }
        public int PositionID { get; set; }
        public int ManagerID { get; set; }
        public string EmployeeID { get; set; }
        public string WorkEmail { get; set; }
        public string WorkPhone { get; set; }
        public string MobilePhone { get; set; }
        public string HomeAddr1 { get; set; }
        public string HomeAddr2 { get; set; }
        public string HomeAddr3 { get; set; }
        public string HomeCity { get; set; }
        public string StateCode { get; set; }
        public string HomeZipCode { get; set; }
        public string PhotoColor { get; set; }
        public decimal HourlyRate { get; set; }
        public decimal TaxRate { get; set; }
        public int PayScheduleID { get; set; }
        public string WorkWeek { get; set; }
        public List<int> CostCenterIDs { get; set; }

        public string UserName { get; set; }
        public string Password { get; set; }
        public Guid UserId { get; set; }
        public int TimeStyleID { get; set; }
        public bool AllowMobilePunch { get; set; }
        public bool PaidTimeOff { get; set; }
        public bool BenefitStatements { get; set; }
        public bool TotalBenefitsStatement { get; set; }
        public string TotalBenefitsStatementName { get; set; }
        public bool PayStubs { get; set; }
        public bool EmployeeDirectory { get; set; }
        public string TimeCardSubmitAcknowledgement { get; set; }
        public bool Ignore_IP_Restriction { get; set; }
        public TimeClockRules TimeClock { get; set; }

        public List<Coverage> Coverages { get; set; }
        public List<Balance> Balances { get; set; }
        public List<SeedRequest> TimeOffRequests { get; set; }
        public List<SeedComment> TimecardComments { get; set; }
    }

    /// <summary>The person's time-clock rules, sent as they are in GetTimeAndAttendanceInfo.</summary>
    public class TimeClockRules
    {
        public bool BreakEntryEnabled { get; set; }
        public bool LunchEntryEnabled { get; set; }
        public double MealBreakMinimumLength { get; set; }
        public int CostCenterConfiguration_ID { get; set; }
        public bool RequireProjectEntry_TC { get; set; }
        public bool RequireCC1Entry_TC { get; set; }
        public bool RequireCC2Entry_TC { get; set; }
        public bool RequireCC3Entry_TC { get; set; }
        public bool RequireCC4Entry_TC { get; set; }
        public bool RequireCC5Entry_TC { get; set; }
        public int DefaultProjectCode_ID { get; set; }
        public int DefaultCostCenter1_ID { get; set; }
        public int DefaultCostCenter2_ID { get; set; }
        public int DefaultCostCenter3_ID { get; set; }
        public int DefaultCostCenter4_ID { get; set; }
        public int DefaultCostCenter5_ID { get; set; }
    }

    /// <summary>Enrolment in a package for a calendar year (0 this year, -1 last year).</summary>
    public class Coverage
    {
        public int PackageID { get; set; }
        public int YearOffset { get; set; }
        public bool Active { get; set; } = true;
    }

    /// <summary>A time-off type's entitlement for a year (0 this year, 1 next year, -1 last year).</summary>
    public class Balance
    {
        public int PTOTypeID { get; set; }
        public int YearOffset { get; set; }
        public float CarriedForward { get; set; }
        public float Accrued { get; set; }
        public float Granted { get; set; }
    }

    /// <summary>
    /// A seed date: Days from the server's start day, or, when MonthDay ("MM-dd") is given, that
    /// day in the year YearOffset from this one.
    /// </summary>
    public class DateSpec
    {
        public int Days { get; set; }
        public int YearOffset { get; set; }
        public string MonthDay { get; set; }

        public DateTime Resolve(DateTime today) => MonthDay == null
            ? today.AddDays(Days)
            : DateTime.ParseExact($"{today.Year + YearOffset}-{MonthDay}", "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }

    public class SeedRequest
    {
        public DateSpec When { get; set; }
        public int PTOTypeID { get; set; }
        public float Units { get; set; }
        public string Status { get; set; }
        public string Comment { get; set; }
    }

    public class SeedComment
    {
        public DateSpec When { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>A clock punch; ClockOut is null while it is open.</summary>
    public class Punch
    {
        public int ID { get; set; }
        public int PersonID { get; set; }
        public DateTime ClockIn { get; set; }
        public DateTime? ClockOut { get; set; }
        public int ProjectType { get; set; }
        public int ProjectCodeID { get; set; }
        public int[] CostCenterIDs { get; set; }
        public string EntryNote { get; set; }
    }

    public class Submission
    {
        public DateTime SubmittedDate { get; set; }
        public string SubmittedBy { get; set; }
        public DateTime? ApprovedDate { get; set; }
        public string ApprovedBy { get; set; }
    }

    /// <summary>Answered as it is: the shape of the app's TimecardComment.</summary>
    public class TimecardComment
    {
        public int TimeclockCommentID { get; set; }
        public int PersonID { get; set; }
        public string Comment { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    /// <summary>Received and answered as it is: the shape of the app's TimeOffRequest.</summary>
    public class TimeOffRequest
    {
        public string FullName { get; set; }
        public int PTORequestID { get; set; }
        public int PersonID { get; set; }
        public int CompanyID { get; set; }
        public DateTime RequestDate { get; set; }
        public int PTOTypeID { get; set; }
        public float Units { get; set; }
        public string Comment { get; set; }
        public string PTOType { get; set; }
        public string PTORequestStatus { get; set; }
        public DateTime DateRequested { get; set; }
        public int ModifiedByID { get; set; }
        public string ModifiedBy { get; set; }
        public float Balance { get; set; }
    }

    /// <summary>Answered as it is: the shape of the app's TimeOffSummary.</summary>
    public class TimeOffSummary
    {
        public string PTOType { get; set; }
        public float CarriedForward { get; set; }
        public float Accrued { get; set; }
        public float Planned { get; set; }
        public float Granted { get; set; }
        public float Taken { get; set; }
        public float Remaining { get; set; }
        public string DependentPTOType { get; set; }
    }
}
