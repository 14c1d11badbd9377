// Stand-in for the app's web service, which can't be had here: the calls the client makes (shared/notes/api-contract.md),
// served in memory, with users and orders loaded from the JSON file named on the command line.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public static class Server
    {
        private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
        private static int responseId;

        /// <summary>
        /// Builds and starts the server. Arguments: the data file, `--maintenance`, and host options such as
        /// `--urls URL` (and `--SessionMinutes N`, default 30).
        /// </summary>
        public static WebApplication Start(string[] args)
        {
            string dataFile = null;
            bool maintenance = false;
            var hostArgs = new List<string>();

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--maintenance")
                    maintenance = true;
                else if (args[i].StartsWith('-'))
                {
                    hostArgs.Add(args[i]);
                    if (!args[i].Contains('=') && i + 1 < args.Length)
                        hostArgs.Add(args[++i]);
                }
                else
                    dataFile = args[i];
            }

            if (dataFile == null)
                throw new ArgumentException("Usage: ApiServer --urls URL data.json [--maintenance]");

            var builder = WebApplication.CreateBuilder(hostArgs.ToArray());
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

            var data = new ApiData(dataFile, TimeSpan.FromMinutes(builder.Configuration.GetValue("SessionMinutes", 30.0)))
                { Maintenance = maintenance };
            builder.Services.AddSingleton(data);

            var app = builder.Build();
            Map(app, data);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        private static void Map(WebApplication app, ApiData data)
        {
            app.MapGet("alive", () => data.Maintenance
                ? Envelope(null, 503, "The servers are down for scheduled maintenance", "-314159")
                : Envelope("OK"));

            app.MapPost("auth/token", (TokenRequest request) =>
            {
                if (data.SignIn(request, out string error, out string code) is string token)
                    return Envelope("Token Generated", token: token);

                // A wrong password is not a fault of the call: the message is a warning, and Data tells the app.
                return code != null ? Envelope(null, 401, error, code) : Envelope(error, 401, error, severity: "Warning");
            });

            app.MapPost("user/forgot_password", (ForgotPasswordRequest request) =>
            {
                if (!data.IsUser(request.Email))
                    return Envelope("Unknown user", 404);

                data.Keep(data.PasswordResets, request.Email);
                app.Logger.LogInformation("Password reset e-mail sent for {User}", request.Email);
                return Envelope("Password Reset Email Sent");
            });

            // Sent with a token only while signed in; a token that is sent must be valid.
            app.MapPost("logging/submit_logs", async (HttpContext context) =>
            {
                string user = null;
                if (context.Request.Headers.Authorization.Count > 0 && (user = data.UserOf(context.Request)) == null)
                    return Results.StatusCode(401);

                var form = await context.Request.ReadFormAsync();
                var files = new Dictionary<string, string>();

                foreach (var file in form.Files)
                {
                    using var reader = new StreamReader(file.OpenReadStream());
                    files[file.FileName] = await reader.ReadToEndAsync();
                }

                data.Keep(data.SubmittedLogs, new SubmittedLogs(user, form.ToDictionary(f => f.Key, f => f.Value.ToString()), files));
                return Envelope("Logs Submitted");
            });

            app.MapPost("logging/report_error", (JsonObject report) =>
                Envelope(new { errorId = data.Keep(data.ErrorReports, report) }));

            var authorized = app.MapGroup("").AddEndpointFilter(async (filter, next) =>
            {
                // A missing, unknown, expired or revoked token: 401 with an empty body.
                if (data.UserOf(filter.HttpContext.Request) is not string user)
                    return Results.StatusCode(401);

                filter.HttpContext.Items["user"] = user;
                return await next(filter);
            });

            authorized.MapPost("auth/enroll_biometrics", (HttpContext context, EnrollBiometricsRequest request) =>
                Envelope(data.EnrollBiometrics(User(context), request.UniqueId)));

            authorized.MapGet("session/keep_alive", (HttpContext context) =>
                Envelope("Session Extended", token: data.ExtendSession(Bearer(context))));

            authorized.MapGet("auth/invalidate_token", (HttpContext context) =>
            {
                data.RevokeSession(Bearer(context));
                return Envelope("Token Revoked");
            });

            // Stubs and full orders are the same here: every order is sent whole.
            authorized.MapGet("orders", (HttpContext context) => Envelope(data.Orders(User(context))));

            authorized.MapGet("orders/{code}", (HttpContext context, string code) =>
                data.Order(User(context), code) is JsonObject order ? Envelope(order) : Results.NotFound());

            authorized.MapPost("orders/{code}/attempts", (HttpContext context, string code, JsonObject attempt) =>
                data.Update(User(context), code, order => order.Attempts.Add(attempt))
                    ? Envelope("Attempt Upload Successful") : Results.NotFound());

            authorized.MapPut("orders/{code}/inspector_notes", (HttpContext context, string code, InspectorNotesRequest request) =>
                data.Update(User(context), code, order => order.Json["inspectorNotes"] = request.InspectorNotes)
                    ? Envelope("Notes successfully updated") : Results.NotFound());

            authorized.MapPost("orders/{code}/photos", async (HttpContext context, string code) =>
            {
                var form = await context.Request.ReadFormAsync();
                if (form.Files["image"] is not IFormFile image)
                    return Results.BadRequest();

                using var bytes = new MemoryStream();
                await image.CopyToAsync(bytes);

                var result = data.AddPhoto(User(context), code, int.Parse(form["sequence"]),
                    int.TryParse(form["labelId"], out int labelId) ? labelId : null, bool.Parse(form["isSystemImage"]), bytes.ToArray());
                return result != null ? Envelope(result) : Results.NotFound();
            });

            authorized.MapGet("photos/{bfileId}/thumb", (string bfileId) =>
                data.Photo(bfileId) is byte[] image ? Results.Bytes(image, "image/jpeg") : Results.NotFound());
        }

        private static string User(HttpContext context) => (string)context.Items["user"];

        private static string Bearer(HttpContext context) => context.Request.Headers.Authorization.ToString()["Bearer ".Length..];

        /// <summary>
        /// The response envelope, written whole so that it goes out with a Content-Length.
        /// </summary>
        private static IResult Envelope(object data, int status = 200, string message = null, string code = null,
                string token = null, string severity = "Error")
            => Results.Text(JsonSerializer.Serialize(new
                {
                    responseId = Interlocked.Increment(ref responseId),
                    data,
                    session = token == null ? null : new { token },
                    messages = message == null ? [] : new[] { new { severity, message, code } },
                }, Json), "application/json; charset=utf-8", statusCode: status);
    }

    public record TokenRequest(string AuthMethod, string AuthToken, string Username, string Password, string UniqueId);
    public record EnrollBiometricsRequest(string UniqueId);
    public record ForgotPasswordRequest(string Email);
    public record InspectorNotesRequest(string InspectorNotes);
}
