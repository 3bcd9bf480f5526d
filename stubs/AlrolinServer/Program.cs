// Stand-in for the company's Rails server, which can't be had here: it serves the users, the
// chantiers and the help images from its data folder (--data, by default the one it ships), with
// the time of their last change, and keeps each weld and grinding that the tablets post as one
// JSON line (photo saved beside it) in the folder given by --received.
using System.Text;
using System.Text.Json;

namespace AlrolinServer
{
    public static class Program
    {
        public static void Main(string[] args) => Create(args).Run();

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var data = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data");
            var received = app.Configuration["received"] ?? "received";
            Directory.CreateDirectory(received);

            app.MapGet("/", () => "ALROLIN");
            app.MapGet("/users/updated_at.txt", () => UpdatedAt(Path.Combine(data, "users.json")));
            app.MapGet("/chantiers/updated_at.txt", () => UpdatedAt(Path.Combine(data, "chantiers.json")));
            app.MapGet("/admin/updated_at.txt", () => UpdatedAt(Directory.GetFiles(Path.Combine(data, "images"))));
            app.MapGet("/users/index2json.json", () => Results.File(Path.Combine(data, "users.json"), "application/json"));
            app.MapGet("/chantiers/index2json.json", () => Results.File(Path.Combine(data, "chantiers.json"), "application/json"));
            app.MapGet("/images/{name}.png", (string name) =>
            {
                var file = Path.Combine(data, "images", Path.GetFileName(name) + ".png");
                return File.Exists(file) ? Results.File(file, "image/png") : Results.NotFound();
            });
            app.MapPost("/soudures.json", async (HttpRequest request) =>
                KnownUser(request, data) ? await Keep(request, received, "soudures") : Results.Unauthorized());
            app.MapPost("/meulages.json", (HttpRequest request) => Keep(request, received, "meulages"));
            return app;
        }

        /// <summary>Last change of those files, in seconds since 1970.</summary>
        static string UpdatedAt(params string[] files) =>
            files.Max(f => new DateTimeOffset(File.GetLastWriteTimeUtc(f)).ToUnixTimeSeconds()).ToString();

        /// <summary>Basic credentials: the e-mail and the password of a user, checked against its encrypted_password.</summary>
        static bool KnownUser(HttpRequest request, string data)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic ")) return false;
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
            using var users = JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "users.json")));
            return credentials.Length == 2 && users.RootElement.EnumerateArray().Any(u =>
                u.GetProperty("email").GetString() == credentials[0]
                && BCrypt.Net.BCrypt.Verify(credentials[1], u.GetProperty("encrypted_password").GetString()));
        }

        static readonly object Lock = new object();

        static async Task<IResult> Keep(HttpRequest request, string received, string kind)
        {
            if (!request.HasFormContentType) return Results.BadRequest("form expected");
            var form = await request.ReadFormAsync();
            var record = form.ToDictionary(f => f.Key, f => f.Value.ToString());
            var lines = Path.Combine(received, kind + ".jsonl");
            int number;
            lock (Lock)
            {
                number = File.Exists(lines) ? File.ReadLines(lines).Count() + 1 : 1;
                foreach (var file in form.Files)
                {
                    var name = $"{kind}-{number}-{file.FileName}";
                    using (var output = File.Create(Path.Combine(received, name)))
                        file.CopyTo(output);
                    record[file.Name] = name;
                }
                File.AppendAllText(lines, JsonSerializer.Serialize(record) + "\n");
            }
            return Results.Created($"/{kind}/{number}", record);
        }
    }
}
