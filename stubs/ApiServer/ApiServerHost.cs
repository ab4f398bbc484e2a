// Stand-in for the company's HR web API and its log collector: the host. It loads the seed data,
// checks the bearer token on every api/ call and maps the endpoints of each area.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ApiServer
{
    public static class ApiServerHost
    {
        public const string DefaultUrl = "http://localhost:5080/";

        /// <summary>
        /// Builds the server. Options: --urls (default http://localhost:5080/), --seed (the seed
        /// file, default seed.json beside the program) and --logs (the folder the log collector
        /// keeps archives in, default ./log-archives).
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => Configure(o.SerializerOptions));

            string seed = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            string logs = builder.Configuration["logs"] ?? "log-archives";

            var app = builder.Build();
            var data = HrData.Load(seed, DateTime.Today);
            var tokens = new Tokens();

            app.Use(async (context, next) =>
            {
                if (context.Request.Path.StartsWithSegments("/api") && tokens.Find(context) == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await context.Response.WriteAsJsonAsync(new { Message = "Authorization has been denied for this request." });
                    return;
                }
                try
                {
                    await next();
                }
                catch (BadHttpRequestException e)
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    await context.Response.WriteAsJsonAsync(new { e.Message });
                }
            });

            TokenEndpoints.Map(app, data, tokens);
            TimeClockEndpoints.Map(app, data);
            TimeOffEndpoints.Map(app, data);
            LookupEndpoints.Map(app, data);
            EmployeeEndpoints.Map(app, data);
            LogCollectorEndpoints.Map(app, logs);
            return app;
        }

        /// <summary>
        /// Keys are written as the property names (the app's models use them as they are), and
        /// times as local wall-clock times without a zone, as the app and this server share a
        /// clock.
        /// </summary>
        public static JsonSerializerOptions Configure(JsonSerializerOptions options)
        {
            options.PropertyNamingPolicy = null;
            options.PropertyNameCaseInsensitive = true;
            options.Converters.Add(new LocalTimeConverter());
            return options;
        }

        class LocalTimeConverter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // RestSharp sends times in UTC ("...Z"); they are turned back into local time.
                var value = DateTime.Parse(reader.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return DateTime.SpecifyKind(value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value, DateTimeKind.Unspecified);
            }

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// Query values as the app sends them: RestSharp writes each value with ToString(), so a date
    /// comes in the app's culture ("12/13/2026 00:00:00", "12/13/2026 12:00:00 AM", ...).
    /// </summary>
    public static class Query
    {
        public static string Text(this HttpRequest request, string name) => request.Query[name].FirstOrDefault() ?? "";

        public static int Int(this HttpRequest request, string name) =>
            int.TryParse(request.Text(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;

        public static bool Bool(this HttpRequest request, string name) => bool.TryParse(request.Text(name), out bool value) && value;

        public static DateTime Date(this HttpRequest request, string name)
        {
            string text = request.Text(name);
            foreach (var culture in new[] { CultureInfo.CurrentCulture, CultureInfo.InvariantCulture, CultureInfo.GetCultureInfo("en-US") })
                if (DateTime.TryParse(text, culture, DateTimeStyles.AllowWhiteSpaces, out DateTime value))
                    return value;
            throw new BadHttpRequestException($"{name} is not a date: '{text}'");
        }
    }
}
