// Stand-in for the company's HR web API: the OAuth password grant (POST token), the bearer tokens
// it hands out, and the signed-in user's own endpoints (api/MobileUser).
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace ApiServer
{
    public class Tokens
    {
        public static readonly TimeSpan Lifetime = TimeSpan.FromHours(24);

        readonly ConcurrentDictionary<string, (Person Person, DateTime Expires)> issued = new ConcurrentDictionary<string, (Person, DateTime)>();

        public string Issue(Person person)
        {
            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).Replace('+', '-').Replace('/', '_').TrimEnd('=');
            issued[token] = (person, DateTime.UtcNow + Lifetime);
            return token;
        }

        /// <summary>The person whose valid bearer token the request carries, or null.</summary>
        public Person Find(HttpContext context)
        {
            string header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            return issued.TryGetValue(header.Substring(7).Trim(), out var entry) && entry.Expires > DateTime.UtcNow ? entry.Person : null;
        }
    }

    public static class TokenEndpoints
    {
        public static void Map(WebApplication app, HrData data, Tokens tokens)
        {
            app.MapPost("token", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                    return Refuse("invalid_request", "The request must be form-encoded.");
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "password")
                    return Refuse("unsupported_grant_type", "The grant type must be password.");
                if (!data.Clients.Any(c => c.ClientId == form["client_id"] && c.ClientSecret == form["client_secret"]))
                    return Refuse("invalid_client", "The client id or secret is incorrect.");
                var person = data.People.FirstOrDefault(p => p.UserName != null && string.Equals(p.UserName, form["username"], StringComparison.OrdinalIgnoreCase));
                if (person == null || person.Password != form["password"])
                    return Refuse("invalid_grant", "The user name or password is incorrect.");

                var now = DateTime.UtcNow;
                return Results.Json(new Dictionary<string, object>
                {
                    ["access_token"] = tokens.Issue(person),
                    ["token_type"] = "bearer",
                    ["expires_in"] = (int)Tokens.Lifetime.TotalSeconds,
                    ["userName"] = person.UserName,
                    ["dradenoUserId"] = person.UserId,
                    [".issued"] = now.ToString("R"),
                    [".expires"] = (now + Tokens.Lifetime).ToString("R"),
                });
            });

            app.MapGet("api/MobileUser/GetMobileUserInfo", (HttpRequest request) =>
            {
                Guid.TryParse(request.Text("dradenoUserId"), out Guid userId);
                var person = data.People.FirstOrDefault(p => p.UserName != null && p.UserId == userId
                    && string.Equals(p.UserName, request.Text("UserId"), StringComparison.OrdinalIgnoreCase));
                if (person == null)
                    return Results.NotFound();
                return Results.Ok(new
                {
                    person.PersonID, data.Company.CompanyID, person.TimeStyleID, person.AllowMobilePunch, person.PaidTimeOff,
                    person.BenefitStatements, person.TotalBenefitsStatement, person.TotalBenefitsStatementName, person.PayStubs,
                    person.EmployeeDirectory, person.TimeCardSubmitAcknowledgement, person.Ignore_IP_Restriction, Logo = (byte[])null,
                });
            });

            app.MapGet("api/MobileUser/GetClientIpAddress", (HttpContext context) =>
            {
                var address = context.Connection.RemoteIpAddress;
                return Results.Json((address?.IsIPv4MappedToIPv6 == true ? address.MapToIPv4() : address)?.ToString());
            });
        }

        static IResult Refuse(string error, string description) =>
            Results.Json(new { error, error_description = description }, statusCode: StatusCodes.Status400BadRequest);
    }
}
