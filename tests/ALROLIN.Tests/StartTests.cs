/*
 * These tests start the app against a live in-process server through TestApp.Start and check what
 * it leaves behind: the page shown, App.status, the user and chantier rows in the local database,
 * the downloaded images and the timestamps file. A failed or unreachable server must still end on
 * the login page. The last test starts twice more in the same home, so the timestamps saved by the
 * first run decide which parts are read again.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using ALROLIN.Models;
using ALROLIN.Views;
using Xunit;

namespace ALROLIN.Tests
{
    public class StartTests
    {
        /// <summary>
        /// These are the five image names expected in the data folder once the sync ends; the test
        /// polls for them because they can still be arriving after Start returns.
        /// </summary>
        static readonly string[] Images = { "Soudure_Profils.png", "Soudure_Nuances.png", "Identification.png", "Procedes.png", "Defauts_metalo.png" };

        [Fact]
        public void Start_syncs_users_chantiers_images_and_timestamps_then_shows_the_login_page()
        {
            using var server = new Server();
            TestApp.Start(server.Url);

            Assert.IsType<LoginPage>(TestApp.CurrentPage);
            Assert.True(App.status);
            Assert.Equal(2, ALROLIN_Client.db.Table<UserSQL>().Count());
            Assert.Equal(3, ALROLIN_Client.db.Table<ChantierSQL>().Count());
            TestApp.WaitFor(() => Images.All(i => File.Exists(Path.Combine(TestApp.DataDir, i))), "the five images");
            var http = new HttpClient();
            // Each part publishes its own updated_at.txt; the images stamp is read from the admin
            // part.
            string Stamp(string part) => http.GetStringAsync(server.Url + part + "/updated_at.txt").Result;
            // The timestamps file must hold these four lines in this order; interventions stays 0
            // because nothing is downloaded for that part at start.
            Assert.Equal(new[] { "users=" + Stamp("users"), "chantiers=" + Stamp("chantiers"), "interventions=0", "images=" + Stamp("admin") },
                File.ReadAllLines(Path.Combine(TestApp.DataDir, "timestamps")));
        }

        [Fact]
        public void Start_without_server_or_with_an_error_page_for_the_users_still_reaches_the_login_page_with_status_false()
        {
            string url;
            // The server is disposed as soon as its URL is taken, so nothing listens there any
            // more when the app starts.
            using (var server = new Server()) url = server.Url;
            TestApp.Start(url);

            Assert.IsType<LoginPage>(TestApp.CurrentPage);
            Assert.False(App.status);
            Assert.Equal(0, ALROLIN_Client.db.Table<UserSQL>().Count());

            using var failing = new Server();
            // An HTML page in place of users.json gives a users reply that cannot be read as user
            // data, and status must still end false.
            File.WriteAllText(Path.Combine(failing.Data, "users.json"), "<html><body>Erreur</body></html>");
            TestApp.Start(failing.Url);
            Assert.IsType<LoginPage>(TestApp.CurrentPage);
            Assert.False(App.status);
        }

        [Fact]
        public void Start_reads_again_only_the_parts_whose_server_timestamp_changed()
        {
            using var server = new Server();
            TestApp.Start(server.Url);
            var home = TestApp.Home;
            ALROLIN_Client.db.DeleteAll<UserSQL>();
            ALROLIN_Client.db.DeleteAll<ChantierSQL>();

            // The same home keeps the saved timestamps, so with unchanged server stamps nothing is
            // read and the emptied tables stay empty.
            TestApp.Start(server.Url, home);
            Assert.Equal(0, ALROLIN_Client.db.Table<UserSQL>().Count());

            var users = Path.Combine(server.Data, "users.json");
            // Moving users.json's write time forward is expected to change only the users stamp,
            // so users come back (2 rows) while chantiers stay at 0.
            File.SetLastWriteTimeUtc(users, File.GetLastWriteTimeUtc(users).AddMinutes(5));
            TestApp.Start(server.Url, home);
            Assert.Equal(2, ALROLIN_Client.db.Table<UserSQL>().Count());
            Assert.Equal(0, ALROLIN_Client.db.Table<ChantierSQL>().Count());
        }
    }
}
