// Stand-in for the studio's account and distribution server: users in memory, codes printed instead of mailed, files from a content folder.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace StudioServer
{
    public class Server
    {
        private static readonly Regex EmailRegex = new Regex("^[a-zA-Z0-9_.+-]+@[a-zA-Z0-9-]+\\.[a-zA-Z0-9-.]+$");

        private readonly string prefix;
        private readonly string contentFolder;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> lastCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Random random = new Random();
        private readonly SymmetricSecurityKey key;

        public Server(string prefix, string contentFolder)
        {
            this.prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            this.contentFolder = Path.GetFullPath(contentFolder);
            var keyBytes = new byte[32];
            using (var generator = RandomNumberGenerator.Create())
                generator.GetBytes(keyBytes);
            key = new SymmetricSecurityKey(keyBytes);
        }

        public void Start()
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// The last confirmation or reset code issued for the e-mail, or null.
        /// </summary>
        public string LastCode(string email)
        {
            lock (users)
                return lastCodes.TryGetValue(email, out var code) ? code : null;
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                var body = request.HasEntityBody ? new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd() : "";
                var fields = JsonConvert.DeserializeObject<Dictionary<string, string>>(body) ?? new Dictionary<string, string>();
                string Field(string name) => fields.TryGetValue(name, out var value) ? value : null;

                switch ((request.HttpMethod, path))
                {
                    case ("POST", "/authentication/register"):
                        Register(response, Field("Email"), Field("Username"), Field("Password"));
                        break;
                    case ("POST", "/authentication/confirm"):
                        Confirm(response, Field("Email"), Field("Code"));
                        break;
                    case ("POST", "/authentication/login"):
                        Login(response, Field("Email"), Field("Password"));
                        break;
                    case ("GET", "/authentication/validate"):
                        var username = Authorize(request);
                        if (username == null)
                            response.StatusCode = 401;
                        else
                            WriteJson(response, 200, CreateToken(username));
                        break;
                    case ("POST", "/authentication/reset_password"):
                        ResetPassword(response, Field("Email"));
                        break;
                    case ("POST", "/authentication/set_new_password"):
                        SetNewPassword(response, Field("Email"), Field("Code"), Field("Password"));
                        break;
                    case ("GET", "/launcher/version_info.json"):
                        WriteSkuInfo(response, "launcher");
                        break;
                    case ("GET", _) when path.StartsWith("/distribution/info/"):
                        if (Authorize(request) == null)
                            response.StatusCode = 401;
                        else
                            WriteSkuInfo(response, path.Substring("/distribution/info/".Length));
                        break;
                    case ("GET", _) when path.StartsWith("/files/"):
                        WriteFile(response, path.Substring("/files/".Length));
                        break;
                    default:
                        response.StatusCode = 404;
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private void Register(HttpListenerResponse response, string email, string username, string password)
        {
            lock (users)
            {
                var errors = new Dictionary<string, string[]>();
                if (string.IsNullOrWhiteSpace(email) || !EmailRegex.IsMatch(email))
                    errors["Email"] = new[] { "The e-mail address is malformed." };
                else if (users.ContainsKey(email))
                    errors["Email"] = new[] { "The e-mail address is already taken." };
                if (string.IsNullOrWhiteSpace(username))
                    errors["Username"] = new[] { "The username is empty." };
                if (string.IsNullOrEmpty(password))
                    errors["Password"] = new[] { "The password is empty." };
                if (errors.Count > 0)
                {
                    WriteError(response, 400, 1, "Validation failed.", errors);
                    return;
                }

                var user = new User { Email = email, Username = username, Password = password };
                user.ConfirmationCode = IssueCode(email, "Confirmation");
                users[email] = user;
            }
            response.StatusCode = 200;
        }

        private void Confirm(HttpListenerResponse response, string email, string code)
        {
            lock (users)
            {
                if (email == null || !users.TryGetValue(email, out var user) || user.ConfirmationCode == null || user.ConfirmationCode != code)
                {
                    WriteError(response, 400, 0, "The confirmation code is wrong.");
                    return;
                }
                user.ConfirmationCode = null;
                user.IsConfirmed = true;
            }
            response.StatusCode = 200;
        }

        private void Login(HttpListenerResponse response, string email, string password)
        {
            string username;
            lock (users)
            {
                if (email == null || !users.TryGetValue(email, out var user) || user.Password != password)
                {
                    WriteError(response, 400, 0, "Wrong e-mail or password.");
                    return;
                }
                if (!user.IsConfirmed)
                {
                    WriteError(response, 400, 2, "The e-mail address is not confirmed.");
                    return;
                }
                username = user.Username;
            }
            WriteJson(response, 200, new { Token = CreateToken(username) });
        }

        private void ResetPassword(HttpListenerResponse response, string email)
        {
            lock (users)
            {
                if (email == null || !users.TryGetValue(email, out var user))
                {
                    WriteError(response, 400, 1, "Validation failed.",
                        new Dictionary<string, string[]> { ["Email"] = new[] { "No user has this e-mail address." } });
                    return;
                }
                user.ResetCode = IssueCode(email, "Password reset");
            }
            response.StatusCode = 200;
        }

        private void SetNewPassword(HttpListenerResponse response, string email, string code, string password)
        {
            lock (users)
            {
                if (email == null || !users.TryGetValue(email, out var user) || user.ResetCode == null || user.ResetCode != code)
                {
                    WriteError(response, 400, 0, "The reset code is wrong.");
                    return;
                }
                if (string.IsNullOrEmpty(password))
                {
                    WriteError(response, 400, 1, "Validation failed.",
                        new Dictionary<string, string[]> { ["Password"] = new[] { "The password is empty." } });
                    return;
                }
                user.ResetCode = null;
                user.Password = password;
            }
            response.StatusCode = 200;
        }

        /// <summary>
        /// Called under the users lock.
        /// </summary>
        private string IssueCode(string email, string kind)
        {
            var code = random.Next(0, 1000000).ToString("D6");
            lastCodes[email] = code;
            Console.WriteLine($"{kind} code for {email}: {code}");
            return code;
        }

        /// <summary>
        /// The name claim is written under its full URI type, as the launcher reads it back.
        /// </summary>
        private string CreateToken(string username)
        {
            var claims = new[]
            {
                new Claim(ClaimTypes.Name, username),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N"))
            };
            var token = new JwtSecurityToken(
                new JwtHeader(new SigningCredentials(key, SecurityAlgorithms.HmacSha256)),
                new JwtPayload(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddDays(7)));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>
        /// The username of a valid token issued by this server run (Bearer scheme), else null.
        /// </summary>
        private string Authorize(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            try
            {
                var parameters = new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    IssuerSigningKey = key
                };
                new JwtSecurityTokenHandler().ValidateToken(header.Substring(7).Trim(), parameters, out var validated);
                var name = ((JwtSecurityToken)validated).Claims.FirstOrDefault(claim => claim.Type == ClaimTypes.Name)?.Value;
                lock (users)
                    return users.Values.Any(user => user.Username == name) ? name : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The files under &lt;content&gt;/&lt;sku&gt;, with the version from &lt;content&gt;/&lt;sku&gt;.version.
        /// </summary>
        private void WriteSkuInfo(HttpListenerResponse response, string sku)
        {
            var folder = Path.Combine(contentFolder, sku);
            if (sku.Length == 0 || sku.IndexOfAny(new[] { '/', '\\' }) >= 0 || sku.Contains("..") || !Directory.Exists(folder))
            {
                response.StatusCode = 404;
                return;
            }
            var versionFile = folder + ".version";
            var items = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(file =>
                {
                    var relative = file.Substring(folder.Length + 1).Replace('\\', '/');
                    using var stream = File.OpenRead(file);
                    var hash = new XxHash64();
                    hash.Append(stream);
                    return new
                    {
                        Path = relative,
                        Size = stream.Length,
                        Source = prefix + "files/" + Uri.EscapeDataString(sku) + "/"
                                 + string.Join("/", relative.Split('/').Select(Uri.EscapeDataString)),
                        XxHash = $"{hash.GetCurrentHashAsUInt64():X16}"
                    };
                })
                .OrderBy(item => item.Path, StringComparer.Ordinal)
                .ToArray();
            WriteJson(response, 200, new
            {
                Id = sku,
                Name = sku,
                Version = File.Exists(versionFile) ? File.ReadAllText(versionFile).Trim() : "1.0.0.0",
                Items = items
            });
        }

        private void WriteFile(HttpListenerResponse response, string relative)
        {
            var slash = relative.IndexOf('/');
            var skuFolder = slash > 0 ? Path.GetFullPath(Path.Combine(contentFolder, relative.Substring(0, slash))) : null;
            var file = skuFolder == null ? null : Path.GetFullPath(Path.Combine(skuFolder, relative.Substring(slash + 1)));
            if (file == null || !skuFolder.StartsWith(contentFolder + Path.DirectorySeparatorChar)
                || !file.StartsWith(skuFolder + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            using var stream = File.OpenRead(file);
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = stream.Length;
            stream.CopyTo(response.OutputStream);
        }

        private static void WriteError(HttpListenerResponse response, int status, int errorCode, string title,
            Dictionary<string, string[]> errors = null)
        {
            WriteJson(response, status, new
            {
                Type = "about:blank",
                Title = title,
                Status = status,
                ErrorCode = errorCode,
                Errors = errors
            });
        }

        private static void WriteJson(HttpListenerResponse response, int status, object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private class User
        {
            public string Email { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public bool IsConfirmed { get; set; }
            public string ConfirmationCode { get; set; }
            public string ResetCode { get; set; }
        }
    }
}
