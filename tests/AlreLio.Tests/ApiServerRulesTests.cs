using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AlreLio.BusinessLogic;
using AlreLio.Interfaces;
using AlreLio.Models;
using AlreLio.Services;
using Xamarin.Forms;
using Xunit;

namespace AlreLio.Tests
{
    /// <summary>
    /// The business-logic rules the jobs rest on that the pages don't reach: the app is started as
    /// MainActivity starts it (its platform services and configuration), then its business-logic
    /// classes are called directly against the server stand-in.
    /// </summary>
    public class ApiServerRulesTests
    {
        /// <summary>
        /// Reads the clock status for the company and person of the signed-in user, so it needs a
        /// successful Login first, since it dereferences SessionVariables.MobileUser.
        /// </summary>
        static int Status(TimeClock timeClock) =>
            ((TimeAndAttendanceInfoResponse)timeClock.GetTimeAndAttendanceInfo(SessionVariables.MobileUser.CompanyID, SessionVariables.MobileUser.PersonID).ResponseObject).TimeClockStatus;

        [Fact]
        public void SignInRefusesABadGrantWithItsDescriptionAndTheApiRefusesCallsWithoutAValidToken()
        {
            // The server starts first so that its Url can become the app's stored API address
            // before anything calls it; disposal runs in reverse, quitting the app before the
            // server stops.
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // settings lets the test repoint the app at another server midway, and credentials
            // shows what sign-in stored on the phone.
            var settings = DependencyService.Get<IAppSettings>();
            var credentials = DependencyService.Get<AlreLio.Interfaces.ICredentials>();

            // A wrong password comes back as BadRequest with the token endpoint's error and
            // description, and nothing is kept: neither the token nor the user name.
            ServiceResponse refused = new LoginService().Login("jdoe", "wrong");
            Assert.Equal(HttpStatusCode.BadRequest, refused.ResponseStatusCode);
            Assert.Equal("invalid_grant", refused.Error);
            Assert.Equal("The user name or password is incorrect.", refused.ErrorDescription);
            Assert.Null(SessionVariables.Token);
            Assert.Null(credentials.UserName);

            // The seeded password signs in, filling the token and user (person 1001) and storing
            // both the user name and the password.
            ServiceResponse signedIn = new LoginService().Login("jdoe", "Welcome1");
            Assert.Equal(HttpStatusCode.OK, signedIn.ResponseStatusCode);
            Assert.False(string.IsNullOrEmpty(SessionVariables.Token));
            Assert.Equal(1001, SessionVariables.MobileUser.PersonID);
            Assert.Equal(("jdoe", "Welcome1"), (credentials.UserName, credentials.Password));

            // The token is kept so it can be put back below; with no token, the server answers
            // Unauthorized.
            string token = SessionVariables.Token;
            SessionVariables.Token = null;
            Assert.Equal(HttpStatusCode.Unauthorized, new TimeClock().GetTimeAndAttendanceInfo(1, 1001).ResponseStatusCode);

            // A token from before the server restarted is stale; once that server is gone nothing
            // listens there any more.
            SessionVariables.Token = token;
            using (var restarted = new ApiServerOnLoopback())
            {
                settings.BaseApiUrl = restarted.Url;
                Assert.Equal(HttpStatusCode.Unauthorized, new TimeOff().GetTimeOffSummary(1001, DateTime.Today.Year).ResponseStatusCode);
            }
            // The restarted server has stopped once its using block ends, and the app reports the
            // refused connection at that address as RequestTimeout.
            Assert.Equal(HttpStatusCode.RequestTimeout, new LoginService().Login("jdoe", "Welcome1").ResponseStatusCode);

            // The .invalid top-level domain is reserved and never resolves, so the app answers
            // NotAcceptable and puts the failure's name in ResponseDescription.
            settings.BaseApiUrl = "http://alrelio-api.invalid/";
            ServiceResponse unresolved = new TimeClock().GetTimeAndAttendanceInfo(1, 1001);
            Assert.Equal(HttpStatusCode.NotAcceptable, unresolved.ResponseStatusCode);
            Assert.Equal("NameResolutionFailure", unresolved.ResponseDescription);
        }

        [Fact]
        public void PunchesMoveTheClockThroughBreakAndLunchToClockedOut()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            Assert.Equal(HttpStatusCode.OK, new LoginService().Login("jdoe", "Welcome1").ResponseStatusCode);
            var user = SessionVariables.MobileUser;
            var timeClock = new TimeClock();
            // Only projectType changes between punches; the other ids, the empty text and the
            // zeros are the same on every call.
            HttpStatusCode Punch(int projectType) =>
                timeClock.UpdateTimeClock(user.CompanyID, user.PersonID, DateTime.Now, 11, user.PersonID, "", 21, 31, 0, 0, 0, projectType).ResponseStatusCode;

            // As the time clock page sends them: break and lunch close the open punch first.
            Assert.Equal(2, Status(timeClock));
            // Project type 1 opens a punch that the detail list below names Work, and the status
            // reads 1 while it is open.
            Assert.Equal(HttpStatusCode.NoContent, Punch(1));
            Assert.Equal(1, Status(timeClock));
            Assert.Equal(HttpStatusCode.NoContent, timeClock.ClockOut(user.PersonID).ResponseStatusCode);
            // Project type 3 opens the second punch, which the detail list names Break, and the
            // status reads 3 while it is open.
            Assert.Equal(HttpStatusCode.NoContent, Punch(3));
            Assert.Equal(3, Status(timeClock));
            Assert.Equal(HttpStatusCode.NoContent, timeClock.ClockOut(user.PersonID).ResponseStatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Punch(1));
            Assert.Equal(1, Status(timeClock));
            Assert.Equal(HttpStatusCode.NoContent, timeClock.ClockOut(user.PersonID).ResponseStatusCode);
            // Project type 2 opens the fourth punch, which the detail list names Lunch, and the
            // status reads 4 while it is open.
            Assert.Equal(HttpStatusCode.NoContent, Punch(2));
            Assert.Equal(4, Status(timeClock));
            Assert.Equal(HttpStatusCode.NoContent, timeClock.ClockOut(user.PersonID).ResponseStatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Punch(1));
            Assert.Equal(1, Status(timeClock));
            Assert.Equal(HttpStatusCode.NoContent, timeClock.ClockOut(user.PersonID).ResponseStatusCode);
            // After the last ClockOut the status is back to the starting 2, and a further ClockOut
            // with no open punch is refused with BadRequest.
            Assert.Equal(2, Status(timeClock));
            Assert.Equal(HttpStatusCode.BadRequest, timeClock.ClockOut(user.PersonID).ResponseStatusCode);

            // Today's punches come back in the order sent, five in all, and each has a ClockOut
            // time because every punch was closed.
            var details = ((TimecardClockDetailResponse)timeClock.GetHoursByPerson(user.PersonID, DateTime.Today, DateTime.Today).ResponseObject).TimecardClockDetails;
            Assert.Equal(new[] { "Work", "Break", "Work", "Lunch", "Work" }, details.Select(d => d.PunchType));
            Assert.All(details, d => Assert.NotNull(d.ClockOut));
        }

        [Fact]
        public void ARequestOnABlackoutDateIsRefusedInTheEnvelopeAndAValidOneMovesTheBalance()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            Assert.Equal(HttpStatusCode.OK, new LoginService().Login("jdoe", "Welcome1").ResponseStatusCode);
            var user = SessionVariables.MobileUser;
            var timeOff = new TimeOff();
            // The valid date is five days ahead, and the test takes it to be outside the blackout
            // list.
            DateTime valid = DateTime.Today.AddDays(5);
            // This is the first blackout date the server reports within the next 60 days; First
            // throws if the seed has none in that window.
            DateTime blackout = ((BlackoutDateResponse)timeOff.GetBlackoutDatesByDateRange(user.CompanyID, DateTime.Today, DateTime.Today.AddDays(60)).ResponseObject).BlackoutDates.First().Date;
            // Each request is eight units of Vacation with a new TempID, so two requests built for
            // different dates are separate entries.
            TimeOffRequest Vacation(DateTime date) => new TimeOffRequest
            {
                PersonID = user.PersonID, CompanyID = user.CompanyID, ModifiedByID = user.PersonID, RequestDate = date,
                DateRequested = DateTime.Today, PTOTypeID = 1, PTOType = "Vacation", Units = 8, Comment = "", TempID = Guid.NewGuid().ToString(),
            };
            // Reads the Vacation balance for the valid date's year; Single throws if the summary
            // has no Vacation row or has more than one.
            float Remaining() => ((TimeOffSummaryResponse)timeOff.GetTimeOffSummary(user.PersonID, valid.Year).ResponseObject).TimeOffSummaries.Single(s => s.PTOType == "Vacation").Remaining;
            List<TimeOffRequest> Requests(int year) => ((TimeOffRequestResponse)timeOff.GetTimeOffRequests(user.PersonID, year).ResponseObject).TimeOffRequests;
            float before = Remaining();

            // The batch mixes the valid date with the blackout date, and the whole batch is
            // refused in the returned envelope with 400 and error code 1.
            var refused = timeOff.UpdateTimeOffRequestV2(new List<TimeOffRequest> { Vacation(valid), Vacation(blackout) });
            Assert.Equal(400, refused.HttpStatusCode);
            Assert.Equal(1, refused.TimeOffErrorCode);
            // The message names the blackout date in MM/dd/yyyy form, and the error list holds
            // that one date only.
            Assert.Contains($"{blackout:MM/dd/yyyy} is a blackout date.", refused.Message);
            Assert.Equal(blackout, refused.Errors.Single().Dates.Single().Date);
            // Neither date was stored; both years are read because a blackout up to 60 days ahead
            // can fall in the next year.
            Assert.DoesNotContain(Requests(valid.Year).Concat(Requests(blackout.Year)), r => r.RequestDate == valid || r.RequestDate == blackout);
            Assert.Equal(before, Remaining());

            // Sent alone, the valid date is accepted and waits as Pending, and the balance already
            // drops by its 8 units: 80 remaining would become 72.
            var accepted = timeOff.UpdateTimeOffRequestV2(new List<TimeOffRequest> { Vacation(valid) });
            Assert.Equal(200, accepted.HttpStatusCode);
            Assert.Equal("Pending", Requests(valid.Year).Single(r => r.RequestDate == valid).PTORequestStatus);
            Assert.Equal(before - 8, Remaining());
        }
    }
}
