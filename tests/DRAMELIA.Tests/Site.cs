// Shared helpers: the running site (SITE_URL), its databases (PG_PORT), users in Identity's v2 hash format,
// a browser-like client with cookies, and the antiforgery token of a form.
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAMELIA.Tests
{
    public static class Site
    {
        /// <summary>
        /// Base address of the site under test; SITE_URL overrides it, and PG_PORT likewise sets
        /// the PostgreSQL port below.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8081";
        static readonly string Port = Environment.GetEnvironmentVariable("PG_PORT") ?? "5434";
        /// <summary>
        /// Each Lazy runs its WaitFor only once, and later Db calls reuse the stored result without
        /// another request. Lazy&lt;T&gt;'s default mode is thread-safe, so concurrent first
        /// callers wait on a single run.
        /// </summary>
        static readonly Lazy<bool> Ready = new Lazy<bool>(() => WaitFor("/"));
        static readonly Lazy<bool> ToursReady = new Lazy<bool>(() => WaitFor("/Tours/Home/Index"));

        /// <summary>
        /// The "N" format writes the Guid as 32 hex digits with no hyphens, and the first 10 are
        /// appended; for example Unique("v") gives "v" followed by 10 hex characters.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        // The home page makes the marketplace database, the tours page the tours database.
        static bool WaitFor(string path)
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
            // There are up to 60 attempts, 2 seconds apart. An exception and a non-success status
            // both count as a failed attempt, and each request may itself wait up to five minutes
            // before timing out.
            for (int i = 0; i < 60; i++)
            {
                try
                {
                    if (client.GetAsync(Url + path).Result.IsSuccessStatusCode) return true;
                }
                catch (Exception) { }
                Thread.Sleep(2000);
            }
            throw new Exception("The site did not answer at " + Url);
        }

        public static NpgsqlConnection Db(string name = "dramelia")
        {
            // Reading the Lazy value blocks the first caller until the matching page answers, so
            // the database exists before Open is called. Later calls return at once.
            _ = name == "valnovel" ? ToursReady.Value : Ready.Value;
            var con = new NpgsqlConnection($"Host=127.0.0.1;Port={Port};Database={name};Username=postgres");
            con.Open();
            return con;
        }

        /// <summary>
        /// This params overload targets the marketplace database "dramelia"; other databases go
        /// through the three-argument overload.
        /// </summary>
        public static object Scalar(string sql, params object[] args) => Scalar("dramelia", sql, args);

        public static object Scalar(string db, string sql, object[] args)
        {
            using var con = Db(db);
            using var cmd = new NpgsqlCommand(sql, con);
            // Values bind to p0, p1, … in order, matching @p0, @p1 in the SQL. A null value is
            // sent as DBNull.Value, so it becomes SQL NULL.
            for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
            // ExecuteScalar returns the first column of the first row. For INSERT … RETURNING that
            // is the new Id, and for a SELECT it is the value read.
            return cmd.ExecuteScalar();
        }

        // Inserts a row into "dbo"."table" and returns its "Id".
        public static object Insert(string table, object values, string db = "dramelia")
        {
            // Columns and placeholders come from the same property array, so they pair up in
            // whatever order reflection returns. Example: new { Title = t, IsActive = true } on
            // "Blogs" becomes INSERT INTO "dbo"."Blogs" ("Title", "IsActive") VALUES (@p0, @p1)
            // RETURNING "Id".
            var props = values.GetType().GetProperties();
            var cols = string.Join(", ", props.Select(p => "\"" + p.Name + "\""));
            var pars = string.Join(", ", props.Select((p, i) => "@p" + i));
            return Scalar(db, $"INSERT INTO \"dbo\".\"{table}\" ({cols}) VALUES ({pars}) RETURNING \"Id\"",
                props.Select(p => p.GetValue(values)).ToArray());
        }

        /// <summary>
        /// The result is one 0 byte, a 16-byte random salt and a 32-byte PBKDF2 key (HMAC-SHA1,
        /// 1000 iterations). That makes 49 bytes, Base64-encoded.
        /// </summary>
        public static string HashPassword(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            var key = Rfc2898DeriveBytes.Pbkdf2(password, salt, 1000, HashAlgorithmName.SHA1, 32);
            return Convert.ToBase64String(new byte[] { 0 }.Concat(salt).Concat(key).ToArray());
        }

        // Makes a user of the given userType (admin 0, vendor 1, customer 2, staff 3, vendorEmployee 4); returns its Id.
        public static string AddUser(string userName, int loginType, bool active = true, string createdBy = null, bool flags = false)
        {
            var id = Guid.NewGuid().ToString();
            // Every user gets the password Secret1!, which SignIn posts. Level is 0, the email is
            // unconfirmed, and DisplayName is "Name " plus the user name. loginType goes into
            // LoginType, and @p9 fills all eight management columns with flags.
            Scalar(@"INSERT INTO ""dbo"".""AspNetUsers"" (""Id"", ""UserName"", ""Email"", ""EmailConfirmed"", ""PasswordHash"",
                ""SecurityStamp"", ""PhoneNumberConfirmed"", ""TwoFactorEnabled"",
                ""LoginType"", ""DisplayName"", ""IsActive"", ""Level"", ""CreatedBy"", ""CreatedAt"", ""AdManagement"",
                ""OfferManagement"", ""VendorManagement"", ""PackageManagement"", ""CategoryManagement"", ""BlogsManagement"",
                ""CustomerManagement"", ""StaffManagement"")
                VALUES (@p0, @p1, @p2, false, @p3, @p4, false, false, @p5, @p6, @p7, 0, @p8, now(),
                @p9, @p9, @p9, @p9, @p9, @p9, @p9, @p9)",
                id, userName, userName + "@test.example", HashPassword("Secret1!"), Guid.NewGuid().ToString(), loginType,
                "Name " + userName, active, createdBy, flags);
            return id;
        }

        /// <summary>
        /// Returns the user name, not the Id, ready to pass to SignIn.
        /// </summary>
        public static string AddUserName(int loginType, bool active = true, string createdBy = null, bool flags = false)
        {
            var name = Unique("user");
            AddUser(name, loginType, active, createdBy, flags);
            return name;
        }

        // A new user of that userType, signed in.
        public static (string Id, Browser B) SignedIn(int loginType)
        {
            var name = Unique("user");
            var id = AddUser(name, loginType);
            return (id, SignIn(name));
        }

        // A column of the row with that "Id" in "dbo"."table".
        public static object Col(string table, string col, object id) =>
            Scalar($"SELECT \"{col}\" FROM \"dbo\".\"{table}\" WHERE \"Id\" = @p0", id);

        /// <summary>
        /// The GET returns the login form, and the container keeps any cookie it sets; Post takes
        /// the antiforgery token from that page. The cookie the login response sets stays in b for
        /// later requests, and the login result is not checked.
        /// </summary>
        public static Browser SignIn(string userName)
        {
            var b = new Browser();
            var page = b.Get("/Account/Login");
            b.Post("/Account/Login", page, ("UserName", userName), ("Password", "Secret1!"));
            return b;
        }
    }

    public class Browser
    {
        /// <summary>
        /// All requests of this Browser share this container, so cookies set by one response go out
        /// with the next request.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();
        public readonly HttpClient Client;
        /// <summary>
        /// The response of the latest Get or Post; Location and status checks read it.
        /// </summary>
        public HttpResponseMessage Last;

        public Browser()
        {
            // With redirects off, a 3xx response comes back as is. Tests read Location and follow
            // it with Get when they need the next page.
            Client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false })
            { BaseAddress = new Uri(Site.Url), Timeout = TimeSpan.FromMinutes(5) };
        }

        // The redirect target of the last response, or null.
        public string Location => Last.Headers.Location?.OriginalString;

        public string Get(string path)
        {
            // Blocks on .Result and reads the body as a string, whatever the status.
            Last = Client.GetAsync(path).Result;
            return Last.Content.ReadAsStringAsync().Result;
        }

        // Posts the form fields, with the antiforgery token of the page the form came from when there is one.
        public string Post(string path, string formPage, params (string, string)[] fields)
        {
            var list = fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)).ToList();
            // The pattern expects the name, type and value attributes in that order. The value is
            // HTML-decoded because it sits inside an attribute. A null page leaves the post
            // without a token.
            var token = Regex.Match(formPage ?? "", "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
            if (token.Success) list.Add(new("__RequestVerificationToken", WebUtility.HtmlDecode(token.Groups[1].Value)));
            Last = Client.PostAsync(path, new FormUrlEncodedContent(list)).Result;
            return Last.Content.ReadAsStringAsync().Result;
        }

        // Presses the button of the form on the page at listPath that posts to path, as a browser does.
        public string Press(string path, string listPath)
        {
            var page = Get(listPath);
            // The page must hold a form that posts to path; only its token is sent, with no other
            // fields.
            Assert.Contains($"action=\"{path}\"", page);
            return Post(path, page);
        }

        // Posts a multipart form with one image file named ImageFile.
        public string PostFile(string path, string formPage, string fileName, params (string, string)[] fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var f in fields) form.Add(new StringContent(f.Item2), f.Item1);
            var token = Regex.Match(formPage ?? "", "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
            if (token.Success) form.Add(new StringContent(WebUtility.HtmlDecode(token.Groups[1].Value)), "__RequestVerificationToken");
            // The file body is this fixed eight-byte array sent with an image/png content type
            // under fileName.
            var file = new ByteArrayContent(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
            form.Add(file, "ImageFile", fileName);
            Last = Client.PostAsync(path, form).Result;
            return Last.Content.ReadAsStringAsync().Result;
        }
    }
}
