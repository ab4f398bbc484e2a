// Stand-in for the company's HR web API: the employee's own records (api/Employee, api/Benefits):
// pay stubs and their PDF, the directory, the profile, benefit coverage periods and the benefit and
// total statements as PDF. Reports are sent as a JSON string (base64), as the app reads them.
namespace ApiServer
{
    public static class EmployeeEndpoints
    {
        record Stub(Period Period, string CheckNumber, Hours Hours, decimal Rate, decimal Gross, decimal Deductions, decimal Taxes, decimal Net);

        public static void Map(WebApplication app, HrData data)
        {
            // The stubs paid in the year from startDate on, newest first.
            app.MapGet("api/Employee/GetPayStubsByDate", (HttpRequest request) =>
            {
                DateTime from = request.Date("startDate").Date;
                lock (data.Sync)
                {
                    var person = data.Person(request.Int("personID"));
                    if (person == null)
                        return Results.NotFound();
                    return Results.Ok(Stubs(data, person).Where(s => s.Period.PayDate >= from && s.Period.PayDate < from.AddYears(1)).Reverse().Select(s => new
                    {
                        person.PersonID, data.Company.CompanyID, PayPeriodStart = s.Period.Start, PayPeriodEnd = s.Period.End, s.Period.PayDate,
                        Indicator = "R", s.CheckNumber, DataStub = false, NetPay = s.Net,
                    }).ToList());
                }
            });

            app.MapGet("api/Employee/GetPayStubReport", (HttpRequest request) =>
            {
                DateTime start = request.Date("periodStartDate").Date;
                lock (data.Sync)
                {
                    var person = data.Person(request.Int("personID"));
                    var stub = person == null ? null : Stubs(data, person).FirstOrDefault(s => s.Period.Start == start && s.CheckNumber == request.Text("checkNumber"));
                    if (stub == null)
                        return Results.NotFound();
                    return Results.Json(Reports.Pdf("Pay Stub", new[]
                    {
                        data.Company.Name, $"{person.FullName} (employee {person.EmployeeID})",
                        $"Pay period {stub.Period.Range}", $"Pay date {stub.Period.PayDate:MM/dd/yyyy}, check {stub.CheckNumber}",
                    }, new (string, string)[]
                    {
                        ("Earnings", null),
                        ($"Regular {stub.Hours.Regular} h at {Reports.Money(stub.Rate)}", Reports.Money((decimal)stub.Hours.Regular * stub.Rate)),
                        ($"Overtime {stub.Hours.Overtime} h at {Reports.Money(stub.Rate * 1.5m)}", Reports.Money((decimal)stub.Hours.Overtime * stub.Rate * 1.5m)),
                        ($"Paid time off {stub.Hours.TimeOff} h at {Reports.Money(stub.Rate)}", Reports.Money((decimal)stub.Hours.TimeOff * stub.Rate)),
                        ("Gross pay", Reports.Money(stub.Gross)),
                        ("Deductions", null),
                        ("Benefits", Reports.Money(stub.Deductions)),
                        ($"Taxes withheld ({person.TaxRate:P0})", Reports.Money(stub.Taxes)),
                        ("Net pay", Reports.Money(stub.Net)),
                    }));
                }
            });

            app.MapGet("api/Employee/GetEmployeeDirectorySearch", (HttpRequest request) =>
            {
                string first = request.Text("firstname").Trim(), last = request.Text("lastname").Trim();
                int department = request.Int("departmentID"), position = request.Int("positionID");
                lock (data.Sync)
                {
                    return Results.Ok(data.People
                        .Where(p => p.FirstName.StartsWith(first, StringComparison.OrdinalIgnoreCase) && p.LastName.StartsWith(last, StringComparison.OrdinalIgnoreCase)
                            && (department == 0 || p.DepartmentID == department) && (position == 0 || p.PositionID == position))
                        .OrderBy(p => p.LastName).ThenBy(p => p.FirstName)
                        .Select(p => new
                        {
                            p.FirstName, p.LastName, Department = data.Departments.GetValueOrDefault(p.DepartmentID),
                            Position = data.Positions.GetValueOrDefault(p.PositionID), p.WorkPhone, p.WorkEmail,
                        }).ToList());
                }
            });

            app.MapGet("api/Employee/GetEmployeeProfile", (HttpRequest request) =>
            {
                var person = data.Person(request.Int("personID"));
                if (person == null)
                    return Results.NotFound();
                return Results.Ok(new
                {
                    person.WorkEmail, person.WorkPhone, person.MobilePhone, person.HomeAddr1, person.HomeAddr2, person.HomeAddr3,
                    person.HomeCity, person.StateCode, person.HomeZipCode, ImageFile = Reports.Photo(person.PhotoColor),
                });
            });

            // Coverage periods are calendar years of enrolment in a package, newest first.
            app.MapGet("api/Benefits/GetCoveragesRanges", (HttpRequest request) =>
            {
                var person = data.Person(request.Int("personID"));
                if (person == null)
                    return Results.NotFound();
                return Results.Ok((person.Coverages ?? new List<Coverage>()).Where(c => c.Active || !request.Bool("activeOnly"))
                    .OrderByDescending(c => c.YearOffset).Select(c =>
                    {
                        var package = data.Packages.First(p => p.PackageID == c.PackageID);
                        int year = data.Today.Year + c.YearOffset;
                        return new { package.PackageID, package.PackageName, EffectiveDate = new DateTime(year, 1, 1), ExpirationDate = new DateTime(year, 12, 31), package.DefaultBenefitStatement };
                    }).ToList());
            });

            app.MapGet("api/Benefits/GetBenfitsStatementReport", (HttpRequest request) =>
            {
                var person = data.Person(request.Int("personID"));
                DateTime effective = request.Date("effectiveDate"), expiration = request.Date("expirationDate");
                var coverage = person?.Coverages?.FirstOrDefault(c => c.PackageID == request.Int("packageID") && data.Today.Year + c.YearOffset == effective.Year);
                if (coverage == null)
                    return Results.NotFound();
                var package = data.Packages.First(p => p.PackageID == coverage.PackageID);
                var rows = new List<(string, string)> { ("Monthly cost: yours / the company's", null) };
                rows.AddRange(package.Plans.Select(p => (p.Name, $"{Reports.Money(p.EmployeeCost)} / {Reports.Money(p.EmployerCost)}")));
                rows.Add(("Total per month", $"{Reports.Money(package.Plans.Sum(p => p.EmployeeCost))} / {Reports.Money(package.Plans.Sum(p => p.EmployerCost))}"));
                rows.Add(("Total for the year", $"{Reports.Money(12 * package.Plans.Sum(p => p.EmployeeCost))} / {Reports.Money(12 * package.Plans.Sum(p => p.EmployerCost))}"));
                return Results.Json(Reports.Pdf("Benefit Statement", new[]
                {
                    data.Company.Name, person.FullName, $"{package.PackageName}, {effective:MM/dd/yyyy} - {expiration:MM/dd/yyyy}",
                    coverage.Active ? "Enrolled" : "Waived",
                }, rows));
            });

            // Pay, the company's benefit contributions and the time off left, over the period given.
            app.MapGet("api/Benefits/GetTotalBenfitsStatementReport", (HttpRequest request) =>
            {
                DateTime effective = request.Date("effectiveDate").Date, expiration = request.Date("expirationDate").Date;
                int packageID = request.Int("packageID");
                lock (data.Sync)
                {
                    var person = data.Person(request.Int("personID"));
                    if (person == null)
                        return Results.NotFound();
                    decimal pay = Math.Round(person.HourlyRate * 40 * (decimal)((expiration - effective).Days + 1) / 7, 2);
                    var rows = new List<(string, string)> { ("Pay", null), ($"Base pay, 40 h a week at {Reports.Money(person.HourlyRate)}", Reports.Money(pay)), ("Benefits paid by the company", null) };
                    decimal total = pay;
                    foreach (var coverage in (person.Coverages ?? new List<Coverage>()).Where(c => c.Active && (packageID == 0 || c.PackageID == packageID)))
                    {
                        int year = data.Today.Year + coverage.YearOffset, months = 0;
                        for (var month = new DateTime(effective.Year, effective.Month, 1); month <= expiration; month = month.AddMonths(1))
                            months += month.Year == year ? 1 : 0;
                        foreach (var plan in data.Packages.First(p => p.PackageID == coverage.PackageID).Plans.Where(p => months > 0))
                        {
                            rows.Add(($"{plan.Name} ({year}, {months} months)", Reports.Money(plan.EmployerCost * months)));
                            total += plan.EmployerCost * months;
                        }
                    }
                    rows.Add(("Paid time off", null));
                    foreach (var summary in data.TimeOffTypes.Select(t => data.Summary(person.PersonID, t.ID, data.Today.Year)).Where(s => s != null))
                    {
                        rows.Add(($"{summary.PTOType}, {summary.Remaining} h left", Reports.Money((decimal)summary.Remaining * person.HourlyRate)));
                        total += (decimal)summary.Remaining * person.HourlyRate;
                    }
                    rows.Add(("Total", Reports.Money(total)));
                    return Results.Json(Reports.Pdf(person.TotalBenefitsStatementName ?? "Total Benefits Statement",
                        new[] { data.Company.Name, person.FullName, $"{effective:MM/dd/yyyy} - {expiration:MM/dd/yyyy}" }, rows));
                }
            });
        }

        /// <summary>
        /// A stub for each pay period paid by now: its hours at the person's rate (overtime at
        /// time and a half), less the benefits of the packages enrolled in that year and the taxes.
        /// </summary>
        static IEnumerable<Stub> Stubs(HrData data, Person person)
        {
            int periodDays = data.Schedule(person).PeriodDays;
            foreach (var period in data.Periods(person).Where(p => p.PayDate <= data.Today))
            {
                var hours = data.Hours(person.PersonID, period.Start, period.End);
                decimal rate = person.HourlyRate;
                decimal gross = Math.Round(((decimal)hours.Regular + (decimal)hours.Overtime * 1.5m + (decimal)hours.TimeOff) * rate, 2);
                decimal deductions = Math.Round((person.Coverages ?? new List<Coverage>()).Where(c => c.Active && data.Today.Year + c.YearOffset == period.PayDate.Year)
                    .Sum(c => data.Packages.First(p => p.PackageID == c.PackageID).Plans.Sum(p => p.EmployeeCost)) * 12 * periodDays / 365, 2);
                decimal taxes = Math.Round((gross - deductions) * person.TaxRate, 2);
                yield return new Stub(period, $"{person.PersonID}{period.Index:000}", hours, rate, gross, deductions, taxes, gross - deductions - taxes);
            }
        }
    }
}
