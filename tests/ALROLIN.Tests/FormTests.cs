/*
 * Drives the weld and grinding forms through the logged-in test app against the server stub. The
 * tests fill and save SE and SA welds, feed scanned labels and a photo through ALROLIN_SCAN and
 * ALROLIN_PHOTO, open a grinding from a stored weld, and check which fields FormulaireIsValid asks
 * for. Saving, loading and navigation finish after Execute returns, so the tests wait with
 * TestApp.WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using ALROLIN.Helpers;
using ALROLIN.Models;
using ALROLIN.ViewModels;
using ALROLIN.Views;
using Xunit;
using Xamarin.Forms;
using ZXing;

namespace ALROLIN.Tests
{
    public class FormTests
    {
        /// <summary>
        /// A weld charge label as built by IdentificationProduitTests: GTIN 03700123456789, batch
        /// LOT42A, serial S001.
        /// </summary>
        static readonly string Charge = IdentificationProduitTests.Label();
        static readonly string Moule = "\u001d0103700987654321" + "11251020" + "10MO77" + "\u001d21B442" + "\u001d240MP60E1A2" + "\u001d422250";

        /// <summary>What a welder enters on any weld form.</summary>
        static void Fill(SoudurePageViewModel form)
        {
            // Chantier 1 comes from the list loaded from the server; the saved weld shows it as
            // "C101 / Renouvellement voie 1".
            form.ChantierSelect = form.ListOfChantier.First(c => c.Id == 1);
            var s = form.Soudure;
            s.Horaire_debut = "08:00"; s.Horaire_fin = "09:30"; s.Heurepriseposte = "07:30";
            // The listed location joins these five parts with slashes: 830000/1/V1/F2/12+300.
            s.Loc_ligne = "830000"; s.Loc_numligne = "1"; s.Loc_voie = "V1"; s.Loc_file = "F2"; s.Loc_pk = "12+300";
            s.Meteo_soleil = true; s.NumSE = "SE-4"; s.Lacune = "25"; s.Profil = "60E1"; s.Nuance = "R260";
            s.Equerrage_About_1 = s.Equerrage_About_2 = s.Profil_About_1 = s.Profil_About_2 = s.Nuance_About_1 = s.Nuance_About_2 = "0.2";
            s.Aspect_conforme = true; s.Obs = "RAS"; s.Etat_fait = true;
            // The last test checks that FormulaireIsValid asks for these fields only on SA welds.
            s.Type_soudure = "Large"; s.Procede_soudage = "PLA"; s.Defaut = "Aucun"; s.Trait = "1"; s.TraitApres = "2"; s.Usure = "0";
        }

        static void Save(SoudurePageViewModel form)
        {
            // Execute returns before the save and the navigation back have finished, so this waits
            // for the main page to become current.
            form.SaveSoudure.Execute();
            TestApp.WaitFor(() => TestApp.CurrentPage is MainPage, "the main page");
        }

        [Fact]
        public void New_SE_weld_names_the_missing_fields_keeps_the_form_on_cancel_then_saves_and_is_listed()
        {
            using var server = new Server();
            var main = TestApp.LogIn(server);
            // AddNewOperation takes the weld mode, SE or SA, and TestApp.Open returns the view
            // model of the page it opens.
            var form = TestApp.Open<SoudurePageViewModel>(() => main.AddNewOperation.Execute("SE"));

            form.SaveSoudure.Execute();
            // One alert lists the missing fields by label, one per line: Chantier and then Numéro
            // SE for an empty SE form, and no row is written.
            Assert.Contains("[alert] Vous devez saisir les informations suivantes !: Chantier" + Environment.NewLine + "Numéro SE", TestApp.Output.ToString());
            Assert.Equal(0, ALROLIN_Client.db.Table<SoudureSQL>().Count());
            // After Cancel the SoudurePage is still current.
            form.Cancel.Execute();
            Assert.IsType<SoudurePage>(TestApp.CurrentPage);

            Fill(form);
            Save(form);
            TestApp.WaitFor(() => main.SoudureMeulages.Count == 1, "the weld in the list");
            Assert.Equal("C101 / Renouvellement voie 1", main.SoudureMeulages[0].Par_chantier);
            Assert.Equal("830000/1/V1/F2/12+300", main.SoudureMeulages[0].Par_localization);
            Assert.Equal($"{DateTime.Now:yyyy-MM-dd}", main.SoudureMeulages[0].Date);
        }

        [Fact]
        public void SA_weld_takes_the_charge_and_the_mould_from_their_scans_and_a_bad_code_clears_them()
        {
            using var server = new Server();
            var main = TestApp.LogIn(server);
            var form = TestApp.Open<SoudurePageViewModel>(() => main.AddNewOperation.Execute("SA"));
            Fill(form);
            form.SaveSoudure.Execute();
            // With the same filled fields, an SA weld still misses its charge and mould, listed
            // first and in that order.
            Assert.Contains(": Charge" + Environment.NewLine + "Moule" + Environment.NewLine, TestApp.Output.ToString());

            Environment.SetEnvironmentVariable("ALROLIN_SCAN", TestApp.Frame(BarcodeFormat.DATA_MATRIX, Charge));
            form.FlashCode.Execute("charge");
            Environment.SetEnvironmentVariable("ALROLIN_SCAN", TestApp.Frame(BarcodeFormat.QR_CODE, "pas une étiquette"));
            form.FlashCode.Execute("moule");
            // A QR code that is not a label decodes to nothing, so the mould identification stays
            // null and its text is set to "".
            Assert.Null(form.IdentificationMoule);
            Assert.Equal("", form.Soudure.Moule);
            Environment.SetEnvironmentVariable("ALROLIN_SCAN", TestApp.Frame(BarcodeFormat.DATA_MATRIX, Moule));
            form.FlashCode.Execute("moule");

            Assert.Equal("LOT42A", form.IdentificationCharge.BatchLot);
            Assert.Equal("MO77", form.IdentificationMoule.BatchLot);
            Save(form);
            var saved = ALROLIN_Client.db.Table<SoudureSQL>().Single();
            // The weld stores the raw scanned strings, not the decoded fields.
            Assert.Equal((Charge, Moule, "SA"), (saved.Charge, saved.Moule, saved.Mode_soudage));
        }

        [Fact]
        public void Photo_is_kept_by_uuid_shown_when_the_weld_is_reopened_and_deleted()
        {
            using var server = new Server();
            var main = TestApp.LogIn(server);
            var photo = Path.Combine(TestApp.NewFolder(), "photo.png");
            // Any bytes will do, because the reopened form must hand back exactly these.
            File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4e, 0x47, 1, 2, 3 });
            Environment.SetEnvironmentVariable("ALROLIN_PHOTO", photo);
            var form = TestApp.Open<SoudurePageViewModel>(() => main.AddNewOperation.Execute("SE"));
            form.TakePhoto.Execute();
            TestApp.WaitFor(() => form.Photo != null, "the photo");
            Fill(form);
            Save(form);
            TestApp.WaitFor(() => main.SoudureMeulages.Count == 1, "the weld in the list");

            // Reopening the listed weld reloads its photo, fields and chantier from storage.
            form = TestApp.Open<SoudurePageViewModel>(() => main.SelectedSoudureMeulage.Execute(main.SoudureMeulages[0]));
            Assert.Equal(File.ReadAllBytes(photo), form.Photo);
            Assert.Equal("12+300", form.Soudure.Loc_pk);
            Assert.Equal(1, form.ChantierSelect.Id);
            form.DelPhoto.Execute();
            Assert.Null(form.Photo);
            // The photo is kept under the weld's uuid, and DelPhoto removes that stored copy as
            // well as the one shown.
            Assert.Null(DataIOHelper.get_photo(form.Soudure.uuid));
        }

        [Fact]
        public void Grinding_from_a_weld_carries_its_chantier_and_location_and_saves()
        {
            using var server = new Server();
            var main = TestApp.LogIn(server);
            // A weld row inserted straight into the database appears only after ApplyFilter
            // reloads the list.
            ALROLIN_Client.db.Insert(new SoudureSQL { Mode_soudage = "SA", Par_chantier_id = 2, Par_chantier = "C102 / Soudures aiguillages", Loc_ligne = "830000", Loc_numligne = "1", Loc_voie = "V2", Loc_file = "F1", Loc_pk = "40+100" });
            main.ApplyFilter.Execute();
            TestApp.WaitFor(() => main.SoudureMeulages.Count == 1, "the weld in the list");

            Page.AlertAnswers.Enqueue("Oui");
            var form = TestApp.Open<MeulagePageViewModel>(() => main.CreateMeulage.Execute(main.SoudureMeulages[0]));
            // The grinding takes the weld's chantier id and its location parts, joined as
            // 830000/1/V2/F1/40+100.
            Assert.Equal(2, form.ChantierSelect.Id);
            Assert.Equal("830000/1/V2/F1/40+100", form.Meulage.Par_localization);
            var m = form.Meulage;
            m.Horaire_debut = "10:00"; m.Horaire_fin = "11:00"; m.Heurepriseposte = "07:30"; m.Meteo_pluie = true;
            m.Procede_soudage = "PLA"; m.Defaut = "Aucun"; m.Profil_e1 = "1"; m.Profil_e2 = "2"; m.Profil_pointu = "3"; m.Profil_creux = "4";
            m.Profil_longueur_meulage = "5"; m.Trace_entrante = "6"; m.Trace_sortante = "7"; m.Trace_longueur_meulage = "8";
            m.Geometrie_conforme = true; m.Obs = "RAS"; m.Etat_fait = true;
            form.SaveMeulage.Execute();

            TestApp.WaitFor(() => TestApp.CurrentPage is MainPage, "the main page");
            var saved = ALROLIN_Client.db.Table<MeulageSQL>().Single();
            // User_id 1 is the logged-in user's id; the inserted weld had none.
            Assert.Equal((2, "C102 / Soudures aiguillages", "40+100", 1), (saved.Par_chantier_id, saved.Par_chantier, saved.Loc_pk, saved.User_id));
        }

        [Fact]
        public void Main_page_scan_shows_a_label_and_opens_an_SA_weld_with_its_charge_or_shows_a_QR_text()
        {
            using var server = new Server();
            var main = TestApp.LogIn(server);
            Environment.SetEnvironmentVariable("ALROLIN_SCAN", TestApp.Frame(BarcodeFormat.QR_CODE, "Chantier C101"));
            // A QR code that is not a label opens the overlay and shows its plain text in Qrcode.
            main.FlashDataMatrix.Execute();
            TestApp.WaitFor(() => main.ViewLabelFlash, "the overlay");
            Assert.Equal("Chantier C101", main.Qrcode);
            main.CloseFlash.Execute();
            Assert.False(main.ViewLabelFlash);

            Environment.SetEnvironmentVariable("ALROLIN_SCAN", TestApp.Frame(BarcodeFormat.DATA_MATRIX, Charge));
            // A DataMatrix label is decoded into IdentificationCharge instead, and
            // AddNewOperationSA then opens an SA weld with that charge.
            main.FlashDataMatrix.Execute();
            TestApp.WaitFor(() => main.ViewLabelFlash, "the overlay");
            Assert.Equal("03700123456789", main.IdentificationCharge.GTIN);
            var form = TestApp.Open<SoudurePageViewModel>(() => main.AddNewOperationSA.Execute());
            Assert.Equal(("SA", Charge), (form.Soudure.Mode_soudage, form.Soudure.Charge));
            Assert.Equal("S001", form.IdentificationCharge.SerialNumber);
        }

        [Fact]
        public void FormulaireIsValid_asks_an_SE_for_its_number_and_an_SA_for_its_charge_mould_and_process()
        {
            // Only field names are compared; FormulaireIsValid returns one ItemControl per missing
            // field.
            string[] Missing(System.Collections.Generic.List<ItemControl> list) => list.Select(i => i.FieldName).ToArray();
            var se = Missing(new SoudureSQL { Mode_soudage = "SE" }.FormulaireIsValid());
            var sa = Missing(new SoudureSQL { Mode_soudage = "SA" }.FormulaireIsValid());
            Assert.Contains("NumSE", se);
            Assert.DoesNotContain("Charge", se);
            Assert.DoesNotContain("Lacune", se);
            var saOnly = new[] { "Charge", "Moule", "Type_soudure", "Procede_soudage", "Defaut", "Trait", "TraitApres", "Usure" };
            // Intersect keeps the order of sa, so this also checks that the SA-only fields come in
            // this order.
            Assert.Equal(saOnly, sa.Intersect(saOnly));
            Assert.Empty(se.Intersect(saOnly));
            Assert.DoesNotContain("NumSE", sa);
            // ConformeIsValid is empty when no aspect box is ticked and becomes OK once
            // Aspect_nonconforme is set.
            Assert.Equal(("", "OK"), (new SoudureSQL().ConformeIsValid, new SoudureSQL { Aspect_nonconforme = true }.ConformeIsValid));

            var meulageSe = Missing(new MeulageSQL { Mode_soudage = "SE" }.FormulaireIsValid());
            var meulageSa = Missing(new MeulageSQL { Mode_soudage = "SA" }.FormulaireIsValid());
            Assert.Empty(meulageSe.Intersect(new[] { "Procede_soudage", "Defaut" }));
            Assert.Equal(new[] { "Procede_soudage", "Defaut" }, meulageSa.Intersect(new[] { "Procede_soudage", "Defaut" }));
            // An empty NumSE still counts as missing.
            Assert.Contains("NumSE", Missing(new MeulageSQL { Mode_soudage = "SE", NumSE = "" }.FormulaireIsValid()));
        }
    }
}
