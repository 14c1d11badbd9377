// Stand-in for the app's web service: what it holds in memory (users, orders, photos, sessions) and what the app sends it.
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.IdentityModel.Tokens;

namespace ApiServer
{
    public class StoredOrder
    {
        public string User;
        public JsonObject Json;
        public List<JsonObject> Attempts = new();
    }

    public record SubmittedLogs(string User, Dictionary<string, string> Fields, Dictionary<string, string> Files);

    public class ApiData
    {
        private class Session
        {
            public string User;
            public DateTime Expires;
            public bool Revoked;
        }

        private readonly List<(string Username, string Password)> users;
        private readonly Dictionary<string, byte[]> photos = new();
        private readonly Dictionary<string, Session> sessions = new();
        private readonly Dictionary<string, (string User, string UniqueId, DateTime Expires)> biometrics = new();
        private readonly SymmetricSecurityKey key = new(RandomNumberGenerator.GetBytes(32));
        private readonly TimeSpan sessionLength;

        public bool Maintenance { get; set; }
        public List<StoredOrder> StoredOrders { get; }
        public List<SubmittedLogs> SubmittedLogs { get; } = new();
        public List<JsonObject> ErrorReports { get; } = new();
        public List<string> PasswordResets { get; } = new();

        /// <summary>
        /// The file holds `users` (username, password), the `metadata` and `photoLabels` every order shares unless it
        /// has its own, and `orders` (the app's order model plus `user`; each existing photo names its `image` file,
        /// relative to the data file).
        /// </summary>
        public ApiData(string file, TimeSpan sessionLength)
        {
            this.sessionLength = sessionLength;
            var root = JsonNode.Parse(File.ReadAllText(file));
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));

            users = root["users"].AsArray().Select(u => ((string)u["username"], (string)u["password"])).ToList();
            StoredOrders = root["orders"].AsArray().Select(node =>
            {
                var order = node.AsObject();
                var stored = new StoredOrder { User = (string)order["user"], Json = order };
                order.Remove("user");
                order["metadata"] ??= root["metadata"].DeepClone();
                order["photoLabels"] ??= root["photoLabels"].DeepClone();
                order["existingPhotos"] ??= new JsonArray();
                order["remotePhotoCount"] = order["existingPhotos"].AsArray().Count;
                ToUtc(order, "dueDate");
                ToUtc(order["flags"]?.AsObject(), "appointmentDateTime");

                foreach (var photo in order["existingPhotos"].AsArray().Select(p => p.AsObject()))
                {
                    photos[(string)photo["bfileId"]] = File.ReadAllBytes(Path.Combine(dir, (string)photo["image"]));
                    photo.Remove("image");
                }

                return stored;
            }).ToList();
        }

        private static void ToUtc(JsonObject json, string name)
        {
            if (json?[name] is JsonValue value)
                json[name] = DateTimeOffset.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).UtcDateTime;
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public bool IsUser(string username) => users.Any(u => Same(u.Username, username));

        public int Keep<T>(List<T> list, T item)
        {
            lock (this)
            {
                list.Add(item);
                return list.Count;
            }
        }

        private string IssueToken(Session session)
        {
            session.Expires = DateTime.UtcNow + sessionLength;
            string token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken("ApiServer", "InspectR",
                [new Claim(JwtRegisteredClaimNames.Sub, session.User), new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N"))],
                DateTime.UtcNow, session.Expires, new SigningCredentials(key, SecurityAlgorithms.HmacSha256)));
            sessions[token] = session;
            return token;
        }

        /// <summary>
        /// A token for the right password or for a live biometric token of this device; else null, the reason and,
        /// for biometrics, the error code.
        /// </summary>
        public string SignIn(TokenRequest request, out string error, out string code)
        {
            error = code = null;

            lock (this)
            {
                if (request.AuthMethod == "biometrics")
                {
                    if (!biometrics.TryGetValue(request.AuthToken ?? "", out var enrolled) || enrolled.UniqueId != request.UniqueId)
                        (error, code) = ("Unknown biometric credentials", "-9005");
                    else if (enrolled.Expires < DateTime.UtcNow)
                        (error, code) = ("Biometric credentials expired", "-9006");
                    else
                        return IssueToken(new Session { User = enrolled.User });

                    return null;
                }

                var user = users.FirstOrDefault(u => Same(u.Username, request.Username));
                if (user.Username == null || user.Password != request.Password)
                {
                    error = "Invalid username or password";
                    return null;
                }

                return IssueToken(new Session { User = user.Username });
            }
        }

        /// <summary>
        /// The user of a live session token in the Authorization header, or null.
        /// </summary>
        public string UserOf(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();

            lock (this)
                return header.StartsWith("Bearer ") && sessions.TryGetValue(header["Bearer ".Length..], out var session)
                    && !session.Revoked && session.Expires > DateTime.UtcNow ? session.User : null;
        }

        /// <summary>
        /// Extends the session and answers a new token for it; the tokens it had stay valid with it.
        /// </summary>
        public string ExtendSession(string token)
        {
            lock (this)
                return IssueToken(sessions[token]);
        }

        public void RevokeSession(string token)
        {
            lock (this)
                sessions[token].Revoked = true;
        }

        public object EnrollBiometrics(string user, string uniqueId)
        {
            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            var expires = DateTime.UtcNow.AddDays(90);

            lock (this)
                biometrics[token] = (user, uniqueId, expires);
            return new { token, expires, success = true };
        }

        private StoredOrder Find(string user, string code)
            => StoredOrders.FirstOrDefault(o => Same(o.User, user) && (string)o.Json["id"] == code);

        public List<JsonNode> Orders(string user)
        {
            lock (this)
                return StoredOrders.Where(o => Same(o.User, user)).Select(o => o.Json.DeepClone()).ToList();
        }

        public JsonNode Order(string user, string code)
        {
            lock (this)
                return Find(user, code)?.Json.DeepClone();
        }

        public bool Update(string user, string code, Action<StoredOrder> change)
        {
            lock (this)
            {
                var order = Find(user, code);
                if (order != null)
                    change(order);
                return order != null;
            }
        }

        /// <summary>
        /// Stores the image under a new bfileId and lists it with the order's existing photos; a sequence already
        /// taken there moves to the end.
        /// </summary>
        public object AddPhoto(string user, string code, int sequence, int? labelId, bool isSystemImage, byte[] image)
        {
            lock (this)
            {
                var order = Find(user, code);
                if (order == null)
                    return null;

                var existing = order.Json["existingPhotos"].AsArray();
                var taken = existing.Select(p => (int)p["sequence"]).ToList();
                int newSequence = taken.Contains(sequence) ? taken.Max() + 1 : sequence;
                string bfileId = Guid.NewGuid().ToString("N");

                photos[bfileId] = image;
                existing.Add(new JsonObject
                {
                    ["labelId"] = labelId, ["bfileId"] = bfileId, ["sequence"] = newSequence, ["isSystemImage"] = isSystemImage,
                });
                order.Json["remotePhotoCount"] = existing.Count;
                return new { success = true, bfileId, newSequence };
            }
        }

        public byte[] Photo(string bfileId)
        {
            lock (this)
                return photos.GetValueOrDefault(bfileId);
        }
    }
}
