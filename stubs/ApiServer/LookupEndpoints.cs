// Stand-in for the company's HR web API: the lookup lists the pickers show (api/Lookups). Each
// answer is {"DropDownDetail": {"Name": {"0": "Select ...", "id": "text", ...}}}: the pages select
// the entry at index 1 by default and take key 0 for "no selection".
namespace ApiServer
{
    public static class LookupEndpoints
    {
        public static void Map(WebApplication app, HrData data)
        {
            MapList(app, data, "GetCostCenterByLevelAndParentAssigned", "CostCenters",
                r => CostCenters(data, r.Int("CostCenterLevel"), r.Int("CostCenterParentId"), data.Person(r.Int("PersonId"))));
            MapList(app, data, "GetCostCenterByLevelAssigned", "CostCenters",
                r => CostCenters(data, r.Int("CostCenterLevel"), null, data.Person(r.Int("PersonId"))));
            MapList(app, data, "GetAllCostCentersByCompany", "CostCenters", r => CostCenters(data, 0, null, null));

            MapList(app, data, "GetPaySchedules", "PaySchedules", r => List("Select Pay Schedule",
                data.PaySchedules.Where(s => s.ID == data.Person(r.Int("PersonID"))?.PayScheduleID).Select(s => (s.ID, s.Name))));
            MapList(app, data, "GetYearOptions", "Years", r => List("Select Year",
                Enumerable.Range(data.FirstYear, data.Today.Year - data.FirstYear + 1).Reverse().Select(y => (y, y.ToString()))));
            MapList(app, data, "GetAllCompanyPositions", "Positions", r => List("Select Position", data.Positions.Select(p => (p.Key, p.Value))));
            MapList(app, data, "GetCompanyDepartments", "Departments", r => List("Select Department", data.Departments.Select(d => (d.Key, d.Value))));

            // Time off: the years the person has balances or requests in (this year first, as the
            // pages select index 1), the types they hold a balance of, and the request statuses.
            MapList(app, data, "GetTimeOffTransactionYears", "Years", r =>
            {
                int personID = r.Int("PersonID");
                var years = (data.Person(personID)?.Balances ?? new List<Balance>()).Select(b => data.Today.Year + b.YearOffset)
                    .Concat(data.Requests.Where(q => q.PersonID == personID).Select(q => q.RequestDate.Year));
                return List("Select Year", years.Distinct().OrderBy(y => y != data.Today.Year).ThenByDescending(y => y).Select(y => (y, y.ToString())));
            });
            MapList(app, data, "GetTimeOffTypes", "TimeOffTypes", r =>
            {
                var held = (data.Person(r.Int("PersonID"))?.Balances ?? new List<Balance>()).Select(b => b.PTOTypeID).ToHashSet();
                return List("Select Time Off Type", data.TimeOffTypes.Where(t => held.Contains(t.ID) && (t.Active || !r.Bool("IncludeOnlyActive"))).Select(t => (t.ID, t.Name)));
            });
            MapList(app, data, "GetTimeOffTransactionTypes", "TransactionTypes", r => List("Select Transaction Type",
                new[] { RequestStatus.Pending, RequestStatus.Approved, RequestStatus.Denied }.Select((s, i) => (i + 1, s))));
        }

        static void MapList(WebApplication app, HrData data, string name, string listName, Func<HttpRequest, Dictionary<int, string>> list)
        {
            app.MapGet("api/Lookups/" + name, (HttpRequest request) =>
            {
                lock (data.Sync)
                    return Results.Ok(new { DropDownDetail = new Dictionary<string, Dictionary<int, string>> { [listName] = list(request) } });
            });
        }

        static Dictionary<int, string> List(string select, IEnumerable<(int Key, string Text)> items)
        {
            var list = new Dictionary<int, string> { [0] = select };
            foreach (var item in items)
                list[item.Key] = item.Text;
            return list;
        }

        /// <summary>
        /// Cost centers of a level (0: every level) under a parent (null: any parent), those
        /// assigned to the person only when one is given.
        /// </summary>
        public static Dictionary<int, string> CostCenters(HrData data, int level, int? parentID, Person assignedTo) =>
            List("Select " + (level == 0 ? "Cost Center" : LevelName(data, level) ?? $"Cost Center {level}"), data.CostCenters
                .Where(c => (level == 0 || c.Level == level) && (parentID == null || c.ParentID == parentID) && (assignedTo == null || assignedTo.CostCenterIDs?.Contains(c.ID) == true))
                .Select(c => (c.ID, c.Name)));

        public static string LevelName(HrData data, int level) => data.Company.CostCenterNames?.ElementAtOrDefault(level - 1);
    }
}
