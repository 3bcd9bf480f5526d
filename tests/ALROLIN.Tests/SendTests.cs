/*
 * Sends stored operations to the server stub and reads back what it kept. Unsent welds and
 * grindings arrive as form fields, with the weld photo, and are then marked sent with today's
 * date. A send the server refuses for a bad password leaves the weld unsent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using ALROLIN.Helpers;
using ALROLIN.Models;
using Xunit;

namespace ALROLIN.Tests
{
    public class SendTests
    {
        /// <summary>
        /// Each line of the stub's kind.jsonl file is one posted form; when the file is absent
        /// nothing was posted, so the list is empty.
        /// </summary>
        static List<Dictionary<string, string>> Received(Server server, string kind)
        {
            var path = Path.Combine(server.Received, kind + ".jsonl");
            return File.Exists(path)
                ? File.ReadLines(path).Select(l => JsonSerializer.Deserialize<Dictionary<string, string>>(l)).ToList()
                : new List<Dictionary<string, string>>();
        }

        [Fact]
        public void Send_delivers_the_unsent_welds_and_grinding_with_their_photo_and_marks_them_sent()
        {
            using var server = new Server();
            var main = TestApp.LogIn(server);
            var photo = new byte[] { 0x89, 0x50, 0x4e, 0x47, 0, 1, 2 };
            ALROLIN_Client.db.Insert(new SoudureSQL { uuid = "s1", Mode_soudage = "SE", NumSE = "SE-4", Par_chantier_id = 1, Par_chantier = "C101", Loc_pk = "12+300", User_id = 1 });
            // The photo is stored under the weld's uuid, s1.
            DataIOHelper.Write_photo("s1", photo);
            ALROLIN_Client.db.Insert(new SoudureSQL { uuid = "s2", Mode_soudage = "SA", Charge = IdentificationProduitTests.Label(), Par_chantier_id = 2, Par_chantier = "C102", Loc_pk = "40+100", User_id = 1 });
            ALROLIN_Client.db.Insert(new MeulageSQL { uuid = "m1", Date_meulage = DateTime.Now, Profil_pointu = "0.3", Par_chantier_id = 2, Par_chantier = "C102", Loc_voie = "V2", User_id = 1 });

            main.SendSoudureMoulage.Execute();
            // The message returns to up to date only once all three operations are marked sent.
            TestApp.WaitFor(() => main.UserMessage == "Vous êtes à jour", "the operations sent");

            var soudures = Received(server, "soudures");
            // Fields are posted in row order; the SA weld has no NumSE but still sends num_se as
            // "".
            Assert.Equal(new[] { ("1", "12+300", "SE-4", "SE"), ("2", "40+100", "", "SA") },
                soudures.Select(s => (s["chantier_id"], s["pk"], s["soudure[num_se]"], s["soudure[mode_soudage]"])));
            Assert.Equal(IdentificationProduitTests.Label(), soudures[1]["soudure[charge]"]);
            // The photo field holds the name of the file the stub saved in its received folder.
            Assert.Equal(photo, File.ReadAllBytes(Path.Combine(server.Received, soudures[0]["soudure[photo]"])));
            var meulage = Received(server, "meulages").Single();
            Assert.Equal(("2", "V2", "0.3"), (meulage["chantier_id"], meulage["voie"], meulage["meulage[profil_pointu]"]));

            main.FilterAll = false;
            main.FilterSent = true;
            TestApp.WaitFor(() => main.SoudureMeulages.Count == 3, "the sent filter");
            Assert.All(main.SoudureMeulages, i => Assert.Equal($"{DateTime.Now:yyyy-MM-dd}", i.DateSent));
        }

        [Fact]
        public void Send_refused_by_the_server_leaves_the_weld_unsent()
        {
            using var server = new Server();
            var main = TestApp.LogIn(server);
            // A wrong password makes the stub answer the weld post with Unauthorized.
            ALROLIN_Client.userpassword = "ancienmotdepasse";
            ALROLIN_Client.db.Insert(new SoudureSQL { uuid = "s1", Mode_soudage = "SE", Par_chantier = "C101", User_id = 1 });

            main.SendSoudureMoulage.Execute();
            // The user message does not change on failure, so the test waits for the loading
            // indicator's closing line instead.
            TestApp.WaitFor(() => TestApp.Output.ToString().EndsWith("[loading] fin" + Environment.NewLine), "the end of the send");

            Assert.Empty(Received(server, "soudures"));
            Assert.False(ALROLIN_Client.db.Table<SoudureSQL>().Single().Flag_sent);
            // With one operation left, the message uses the singular form.
            Assert.Equal("Vous avez 1 opération à envoyer", main.UserMessage);
        }
    }
}
