/*
 * Logs in against the server stub and checks the main page. A wrong password is refused, then the
 * user's name and status appear. The list merges welds and grindings newest first and narrows
 * under the sent, unsent and text filters.
 */
using System;
using System.Linq;
using ALROLIN.Models;
using ALROLIN.ViewModels;
using ALROLIN.Views;
using Xunit;

namespace ALROLIN.Tests
{
    public class MainPageTests
    {
        [Fact]
        public void Login_refuses_a_wrong_password_then_opens_the_main_page_with_the_user_name()
        {
            using var server = new Server();
            TestApp.Start(server.Url);
            var login = TestApp.ViewModel<LoginPageViewModel>();
            login.Email = "jean.dupont@alrolin.example";
            login.Password = "meulage2026";
            login.Login.Execute();

            // The refusal appears as an alert, and the login page stays current.
            Assert.Contains("[alert] Identification: E-mail ou mot de passe incorrect.", TestApp.Output.ToString());
            Assert.IsType<LoginPage>(TestApp.CurrentPage);

            login.Password = "soudure2026";
            login.Login.Execute();
            TestApp.WaitFor(() => TestApp.CurrentPage is MainPage, "the main page");
            var main = TestApp.ViewModel<MainPageViewModel>();
            // The user name is filled in asynchronously after the main page appears.
            TestApp.WaitFor(() => main.Username == "Jean Dupont", "the user name");
            Assert.Equal(1, ALROLIN_Client.user_id);
            // With no operations stored, the message says the tablet is up to date.
            Assert.Equal("Vous êtes à jour", main.UserMessage);
            Assert.Equal("Status OK", main.StatusConnexion);
        }

        [Fact]
        public void Main_list_shows_the_operations_newest_first_and_filters_them()
        {
            using var server = new Server();
            var main = TestApp.LogIn(server);
            var sent = DateTime.Now.AddDays(-1);
            // The three rows are dated two days ago (SA, sent yesterday), today (SE) and yesterday
            // (grinding M).
            ALROLIN_Client.db.Insert(new SoudureSQL { Mode_soudage = "SA", Date_soudure = DateTime.Now.AddDays(-2), Par_chantier = "C101 / Renouvellement voie 1", Loc_pk = "12+300", Flag_sent = true, Date_sent_ticks = sent.Ticks });
            ALROLIN_Client.db.Insert(new SoudureSQL { Mode_soudage = "SE", Date_soudure = DateTime.Now, Par_chantier = "C102 / Soudures aiguillages", Loc_pk = "40+100" });
            ALROLIN_Client.db.Insert(new MeulageSQL { Date_meulage = DateTime.Now.AddDays(-1), Par_chantier = "C101 / Renouvellement voie 1", Loc_pk = "12+350" });
            string[] Shown() => main.SoudureMeulages.Select(i => i.TypeItem).ToArray();

            main.ApplyFilter.Execute();
            // Newest first across both tables: SE today, M yesterday, SA two days ago.
            TestApp.WaitFor(() => Shown().SequenceEqual(new[] { "SE", "M", "SA" }), "all, newest first");
            // ViewItemMeulage is true for the two welds and false for the grinding.
            Assert.Equal(new[] { true, false, true }, main.SoudureMeulages.Select(i => i.ViewItemMeulage));
            // Only SE and M are unsent, hence 2.
            Assert.Equal("Vous avez 2 opérations à envoyer", main.UserMessage);

            // Toggling the filter properties reloads the list without ApplyFilter, whereas
            // TextFilter below needs ApplyFilter.
            main.FilterAll = false;
            main.FilterSent = true;
            TestApp.WaitFor(() => Shown().SequenceEqual(new[] { "SA" }), "the sent ones");
            // DateSent is Date_sent_ticks shown as yyyy-MM-dd.
            Assert.Equal($"{sent:yyyy-MM-dd}", main.SoudureMeulages[0].DateSent);
            Assert.Equal("Mes opérations envoyées", main.TitleOperation);

            main.FilterSent = false;
            main.FilterUnSent = true;
            TestApp.WaitFor(() => Shown().SequenceEqual(new[] { "SE", "M" }), "the unsent ones");

            main.FilterUnSent = false;
            main.FilterAll = true;
            main.TextFilter = "aiguillages";
            main.ApplyFilter.Execute();
            TestApp.WaitFor(() => Shown().SequenceEqual(new[] { "SE" }), "the chantier filter");
            // "12+3" matches the pk values 12+300 and 12+350, so M and SA remain, still newest
            // first.
            main.TextFilter = "12+3";
            main.ApplyFilter.Execute();
            TestApp.WaitFor(() => Shown().SequenceEqual(new[] { "M", "SA" }), "the localisation filter");
        }
    }
}
