/*
 * Holds one record that serves both as a SQLite table row and as a bindable form model. Setters go
 * through BindableBase.SetProperty so bound views update, and several setters also raise change
 * notices for the computed properties that depend on them. The location parts feed the composed
 * Par_localization string, the weather flags feed MeteoIsValid, the geometry pair feeds
 * GeometrieIsValid and the Etat pair feeds ReleaseCancelIsValid. LinkSoudureMeulage fills the
 * chantier, location and schedule fields from a SoudureSQL row in ALROLIN_Client.db.
 * FormulaireIsValid then lists each required field still missing and raises a change notice for it
 * so the form can mark it.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Prism.Mvvm;
using System.Linq;

namespace ALROLIN.Models
{
    public class MeulageSQL : BindableBase
    {
        public MeulageSQL()
        {
        }
        #region Properties
        private int par_chantier_id;
        /// <summary>
        /// sqlite-net treats Id as the auto-incremented primary key, so a new record holds 0 here
        /// until it is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string uuid { get; set; }
        public int Par_chantier_id
        {
            get { return par_chantier_id; }
            set { SetProperty(ref par_chantier_id, value); }
        }

        /// <summary>
        /// Plain auto-properties such as this one raise no change notification, so a view bound to
        /// them does not refresh when code assigns them.
        /// </summary>
        public int User_id { get; set; }

        public string Date { get; set; }
        public long Date_ticks { get; set; }
        public int Journuit { get; set; }

        /// <summary>
        /// String fields start as "" rather than null because FormulaireIsValid reads their Length.
        /// Assigning null to any field checked there would make that call throw a
        /// NullReferenceException.
        /// </summary>
        private string horaire_debut = "";
        public string Horaire_debut
        {
            get { return horaire_debut; }
            set { SetProperty(ref horaire_debut, value); }
        }

        private string horaire_fin = "";
        public string Horaire_fin
        {
            get { return horaire_fin; }
            set { SetProperty(ref horaire_fin, value); }
        }

        private string heurepriseposte = "";
        public string Heurepriseposte
        {
            get { return heurepriseposte; }
            set { SetProperty(ref heurepriseposte, value); }
        }

        public string Date_decision_client { get; set; }

        public string Date_decision_etf { get; set; }


        public string Decision_client { get; set; }

        public string Decision_etf { get; set; }

        private string defaut = "";
        public string Defaut
        {
            get { return defaut; }
            set { SetProperty(ref defaut, value); }
        }


        public int Geometrie { get; set; }

        private string _identification_soudure = "";
        public string Identification_soudure
        {
            get { return _identification_soudure; }
            set { SetProperty(ref _identification_soudure, value); }
        }

        private string obs = "";
        public string Obs
        {
            get { return obs; }
            set { SetProperty(ref obs, value); }
        }

        private string profil_creux = "";
        public string Profil_creux
        {
            get { return profil_creux; }
            set { SetProperty(ref profil_creux, value); }
        }

        private string profil_e1 = "";
        public string Profil_e1
        {
            get { return profil_e1; }
            set { SetProperty(ref profil_e1, value); }
        }

        private string profil_e2 = "";
        public string Profil_e2
        {
            get { return profil_e2; }
            set { SetProperty(ref profil_e2, value); }
        }

        private string profil_longueur_meulage = "";
        public string Profil_longueur_meulage
        {
            get { return profil_longueur_meulage; }
            set { SetProperty(ref profil_longueur_meulage, value); }
        }

        private string profil_pointu = "";
        public string Profil_pointu
        {
            get { return profil_pointu; }
            set { SetProperty(ref profil_pointu, value); }
        }

        private string trace_entrante = "";
        public string Trace_entrante
        {
            get { return trace_entrante; }
            set { SetProperty(ref trace_entrante, value); }
        }

        private string trace_longueur_meulage = "";
        public string Trace_longueur_meulage
        {
            get { return trace_longueur_meulage; }
            set { SetProperty(ref trace_longueur_meulage, value); }
        }

        private string trace_sortante = "";
        public string Trace_sortante
        {
            get { return trace_sortante; }
            set { SetProperty(ref trace_sortante, value); }
        }

        public bool Flag_sent { get; set; }

        public string Par_chantier { get; set; }
        public string Par_intervention { get; set; }
        public int Par_intervention_id { get; set; }



        private string par_localization = "";
        public string Par_localization
        {
            // The getter does not read the stored par_localization. It joins the five Loc_ parts
            // with slashes: ligne "L1", numligne "2", voie "V1", file "G" and pk "12" give
            // "L1/2/V1/G/12", and all-empty parts give "////".
            get { return string.Format("{0}/{1}/{2}/{3}/{4}", Loc_ligne, Loc_numligne, Loc_voie, Loc_file, Loc_pk); ; }
            set { SetProperty(ref par_localization, value); }
        }

        private string user_name = "";
        public string User_name
        {
            get { return user_name; }
            set { SetProperty(ref user_name, value); }
        }

        private string loc_ligne = "";
        public string Loc_ligne
        {
            get { return loc_ligne; }
            // Each Loc_ setter also raises a change for Par_localization, because that value is
            // computed and a bound view would otherwise keep showing the old text.
            set { SetProperty(ref loc_ligne, value); RaisePropertyChanged("Par_localization"); }
        }

        private string loc_numligne = "";
        public string Loc_numligne
        {
            get { return loc_numligne; }
            set { SetProperty(ref loc_numligne, value); RaisePropertyChanged("Par_localization"); }
        }

        private string loc_voie = "";
        public string Loc_voie
        {
            get { return loc_voie; }
            set { SetProperty(ref loc_voie, value); RaisePropertyChanged("Par_localization"); }
        }

        private string loc_file = "";
        public string Loc_file
        {
            get { return loc_file; }
            set { SetProperty(ref loc_file, value); RaisePropertyChanged("Par_localization"); }
        }

        private string loc_pk = "";
        public string Loc_pk
        {
            get { return loc_pk; }
            set { SetProperty(ref loc_pk, value); RaisePropertyChanged("Par_localization"); }
        }


        /// <summary>
        /// Defaults to "SA", so a new record takes the SA branch of FormulaireIsValid until the
        /// mode changes.
        /// </summary>
        private string _mode_soudage = "SA";
        public string Mode_soudage
        {
            get { return _mode_soudage; }
            set
            {
                SetProperty(ref _mode_soudage, value);
                // The side effects below run on every assignment, even when the value is
                // unchanged, because the result of SetProperty is not checked.
                if (Mode_soudage == "SE")
                {
                    // Choosing "SE" fills both the identification and NumSE with "SE", which
                    // satisfies the Identification_soudure and NumSE checks in FormulaireIsValid.
                    Identification_soudure = "SE";
                    NumSE = "SE";
                }
                else
                {
                    // Leaving "SE" clears the identification only if it still holds the "SE"
                    // filler, so a value typed by the user is kept. NumSE is left as it is.
                    if (Identification_soudure == "SE")
                        Identification_soudure = "";

                }
            }
        }


        private string procede_soudage = "";
        public string Procede_soudage
        {
            get { return procede_soudage; }
            set { SetProperty(ref procede_soudage, value); }
        }


        public bool Presse { get; set; }
        public int Etat { get; set; }

        #region Météo

        private bool meteo_gel = false;
        public bool Meteo_gel
        {
            get { return meteo_gel; }
            // Each weather setter raises MeteoIsValid so that its "OK" or "" value is recomputed
            // for bound views.
            set { SetProperty(ref meteo_gel, value); RaisePropertyChanged("MeteoIsValid"); }
        }

        private bool meteo_neige = false;
        public bool Meteo_neige
        {
            get { return meteo_neige; }
            set { SetProperty(ref meteo_neige, value); RaisePropertyChanged("MeteoIsValid"); }
        }

        private bool meteo_nuages = false;
        public bool Meteo_nuages
        {
            get { return meteo_nuages; }
            set { SetProperty(ref meteo_nuages, value); RaisePropertyChanged("MeteoIsValid"); }
        }

        private bool meteo_pluie = false;
        public bool Meteo_pluie
        {
            get { return meteo_pluie; }
            set { SetProperty(ref meteo_pluie, value); RaisePropertyChanged("MeteoIsValid"); }
        }

        private bool meteo_soleil = false;
        public bool Meteo_soleil
        {
            get { return meteo_soleil; }
            set { SetProperty(ref meteo_soleil, value); RaisePropertyChanged("MeteoIsValid"); }
        }

        public string Temperature { get; set; }
        #endregion
        private string numSE="";
        public string NumSE
        {
            get { return numSE; }
            set { SetProperty(ref numSE, value); }
        }

        private bool linkSoudure = false;
        /// <summary>
        /// linkSoudure
        /// </summary>
        public bool LinkSoudure
        {
            get { return linkSoudure; }
            set { SetProperty(ref linkSoudure, value); }
        }

        /// <summary>
        /// Starts at the current local time. Date is written only by the setter below, so Date
        /// stays null until Date_meulage is assigned.
        /// </summary>
        private DateTime date_meulage = DateTime.Now;
        public DateTime Date_meulage
        {
            get { return date_meulage; }
            set { SetProperty(ref date_meulage, value);
                // Writes a dash-separated, zero-padded year-month-day string: the year is padded
                // to four digits, and a month of 3 and a day of 5 become "03" and "05".
                Date = String.Format("{0:D4}-{1:D2}-{2:D2}", date_meulage.Year, date_meulage.Month, date_meulage.Day);
            }
        }

        private bool etatjournuit = false;
        public bool Etatjournuit
        {
            get { return etatjournuit; }
            set { SetProperty(ref etatjournuit, value); }
        }
        

        private int temperatureAmbiante = 20;
        public int TemperatureAmbiante
        {
            get { return temperatureAmbiante; }
            set { SetProperty(ref temperatureAmbiante, value); }
        }

        private bool etat_fait = false;
        /// <summary>
        /// ERREUR CONSTATEE
        /// </summary>
        public bool Etat_fait
        {
            get { return etat_fait; }
            // Raises ReleaseCancelIsValid, which depends on both this flag and Etat_annule.
            set { SetProperty(ref etat_fait, value); RaisePropertyChanged("ReleaseCancelIsValid"); }
        }

        private bool etat_annule = false;
        /// <summary>
        /// CONTRÔLE SATISFAISANT
        /// </summary>
        public bool Etat_annule
        {
            get { return etat_annule; }
            set { SetProperty(ref etat_annule, value); RaisePropertyChanged("ReleaseCancelIsValid"); }
        }

        public bool Deleted { get; set; }

        private bool geometrie_conforme = false;
        public bool Geometrie_conforme
        {
            get { return geometrie_conforme; }
            // Raises GeometrieIsValid, which compares this flag with Geometrie_nonconforme.
            set { SetProperty(ref geometrie_conforme, value); RaisePropertyChanged("GeometrieIsValid"); }
        }

        private bool geometrie_nonconforme = false;
        public bool Geometrie_nonconforme
        {
            get { return geometrie_nonconforme; }
            set { SetProperty(ref geometrie_nonconforme, value); RaisePropertyChanged("GeometrieIsValid"); }
        }
        public long Date_sent_ticks { get; set; }


        #endregion
        public string GeometrieIsValid
        {
            get
            {
                // Returns "OK" only when exactly one of the two flags is set. Conforme true with
                // nonconforme false gives "OK". Both false (no choice made) or both true
                // (contradictory choice) gives "".
                if (Geometrie_conforme == Geometrie_nonconforme)
                    return "";
                else
                    return "OK";
            }
        }
        public string ReleaseCancelIsValid
        {
            get
            {
                // Applies the same rule to the Etat pair: exactly one of Etat_fait and Etat_annule
                // must be true.
                if (Etat_fait == Etat_annule)
                    return "";
                else
                    return "OK";
            }
        }
        public string MeteoIsValid
        {
            get
            {
                // Returns "OK" when any weather flag is true, and several may be set at once. Only
                // the all-false case gives "".
                if (Meteo_gel== false &&  Meteo_neige== false &&  Meteo_nuages== false &&  Meteo_pluie== false &&  Meteo_soleil== false )
                    return "";
                else
                    return "OK";
            }
        }


        /// <summary>
        /// Link Soudure => populate Chantier, Ligne, Voie, PK
        /// </summary>
        public void LinkSoudureMeulage(int indexSoudure)
        {
           // Builds a query on the SoudureSQL table filtered by Id. Count and First each run that
           // query against the database.
           var r = ALROLIN_Client.db.Table<SoudureSQL>().Where(s => s.Id == indexSoudure);
            // When no row has that Id, nothing on this record changes, LinkSoudure included.
            if (r.Count()>0)
            {
                SoudureSQL s = r.First();
                // LinkSoudure becomes true only when a matching row is found. This method never
                // sets it back to false.
                LinkSoudure = true;
                NumSE = s.NumSE;
                Par_chantier_id = s.Par_chantier_id;
                Par_chantier =s.Par_chantier;
                Loc_voie = s.Loc_voie;
                Loc_pk = s.Loc_pk;
                Loc_ligne = s.Loc_ligne;
                Loc_numligne = s.Loc_numligne;
                Loc_file = s.Loc_file;
                // The Loc_ parts are copied before this line, so the composed Par_localization
                // already reflects the linked row. This assignment only stores into the backing
                // field, which the getter does not read.
                Par_localization = s.Par_localization;
                Horaire_debut = s.Horaire_debut;
                Horaire_fin = s.Horaire_fin;
                Heurepriseposte = s.Heurepriseposte;
            }
        }


        /// <summary>
        /// Validation formulaire
        /// </summary>
        public List<ItemControl> FormulaireIsValid()
        {

            // Each failed check adds one ItemControl. Its FieldName is the bound property name, or
            // the computed *IsValid name for paired flags, and its TextUser is the label shown to
            // the user. Entries follow the order of the checks, and an empty list means every
            // check passed.
            List<ItemControl> listError = new List<ItemControl>();

            if (Par_chantier_id == 0)
            {
                listError.Add(new ItemControl { FieldName = "Par_chantier_id", TextUser = "Chantier" });
                // Raising the change for the failing field lets bound views re-read it and show it
                // as invalid. Fields that pass raise nothing.
                RaisePropertyChanged("Par_chantier_id");
            }


            // In mode "SE" the Mode_soudage setter has already put "SE" here, so this check fails
            // only in other modes or after the field was cleared.
            if (Identification_soudure.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Identification_soudure", TextUser = "N0 Poinçon" });
                RaisePropertyChanged("Identification_soudure");
            }
            // NumSE is required only in mode "SE". Setting that mode already fills NumSE with
            // "SE", so this fires only if NumSE was emptied afterwards.
            if (Mode_soudage=="SE" &&  NumSE.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "NumSE", TextUser = "Numéro SE" });
                RaisePropertyChanged("NumSE");
            }


            // The procédé and defect fields are required only in mode "SA". In "SE" or any other
            // mode they may stay empty.
            if (Mode_soudage == "SA")
            {

                if (Procede_soudage.Length == 0)
                {
                    listError.Add(new ItemControl { FieldName = "Procede_soudage", TextUser = "Procédé soudage" });
                    RaisePropertyChanged("Procede_soudage");
                }
                if (Defaut.Length == 0)
                {
                    listError.Add(new ItemControl { FieldName = "Defaut", TextUser = "Defaut soudage" });
                    RaisePropertyChanged("Defaut");
                }
            }

            if (Horaire_debut.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Horaire_debut", TextUser = "Horaire début" });
                RaisePropertyChanged("Horaire_debut");
            }

            if (Horaire_fin.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Horaire_fin", TextUser = "Horaire fin" });
                RaisePropertyChanged("Horaire_fin");
            }

            if (Heurepriseposte.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Heurepriseposte", TextUser = "Heure prise de poste" });
                RaisePropertyChanged("Heurepriseposte");
            }

            if (Loc_ligne.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Loc_ligne", TextUser = "Localisation ligne" });
                RaisePropertyChanged("Loc_ligne");
            }

            if (Loc_numligne.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Loc_numligne", TextUser = "Numéro ligne" });
                RaisePropertyChanged("Loc_numligne");
            }

            if (Loc_voie.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Loc_voie", TextUser = "Voie" });
                RaisePropertyChanged("Loc_voie");
            }

            if (Loc_file.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Loc_file", TextUser = "File" });
                RaisePropertyChanged("Loc_file");
            }

            if (Loc_pk.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Loc_pk", TextUser = "PK" });
                RaisePropertyChanged("Loc_pk");
            }


            // Uses the same test as MeteoIsValid: at least one weather flag must be set.
            if (Meteo_gel == false && Meteo_neige == false && Meteo_nuages == false && Meteo_pluie == false && Meteo_soleil == false)
            {
                listError.Add(new ItemControl { FieldName = "MeteoIsValid", TextUser = "Météo" });
                RaisePropertyChanged("MeteoIsValid");
            }

            // Mode_soudage starts as "SA", so this check catches only a mode that was explicitly
            // set to "".
            if (Mode_soudage.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Mode_soudage", TextUser = "Mode de soudage" });
                RaisePropertyChanged("Mode_soudage");
            }


            if (Profil_e1.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Profil_e1", TextUser = "Profil E1" });
                RaisePropertyChanged("Profil_e1");
            }

            if (Profil_e2.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Profil_e2", TextUser = "Profil E2" });
                RaisePropertyChanged("Profil_e2");
            }

            if (Profil_pointu.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Profil_pointu", TextUser = "Profil pointu" });
                RaisePropertyChanged("Profil_pointu");
            }

            if (Profil_creux.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Profil_creux", TextUser = "Profil creux" });
                RaisePropertyChanged("Profil_creux");
            }

            if (Profil_longueur_meulage.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Profil_longueur_meulage", TextUser = "Profil longueur meulage" });
                RaisePropertyChanged("Profil_longueur_meulage");
            }

            if (Trace_sortante.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Trace_sortante", TextUser = "Trace sortante" });
                RaisePropertyChanged("Trace_sortante");
            }

            if (Trace_entrante.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Trace_entrante", TextUser = "Trace entrante" });
                RaisePropertyChanged("Trace_entrante");
            }

            if (Trace_longueur_meulage.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Trace_longueur_meulage", TextUser = "Trace longueur meulage" });
                RaisePropertyChanged("Trace_longueur_meulage");
            }

            // Fails when both geometry flags are unset or both are set, mirroring
            // GeometrieIsValid.
            if (Geometrie_conforme == Geometrie_nonconforme)
            {
                listError.Add(new ItemControl { FieldName = "GeometrieIsValid", TextUser = "Conformité géométrie" });
                RaisePropertyChanged("GeometrieIsValid");
            }

            // Observations are mandatory, so an empty Obs fails the form even when every other
            // field is filled.
            if (Obs.Length == 0)
            {
                listError.Add(new ItemControl { FieldName = "Obs", TextUser = "Commentaires" });
                RaisePropertyChanged("Obs");
            }

            // Fails unless exactly one of Etat_fait and Etat_annule is true, mirroring
            // ReleaseCancelIsValid.
            if (Etat_annule == Etat_fait)
            {
                listError.Add(new ItemControl { FieldName = "ReleaseCancelIsValid", TextUser = "Etat" });
                RaisePropertyChanged("ReleaseCancelIsValid");
            }
            return listError;
        }


    }
}
