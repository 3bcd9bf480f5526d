/*
 * Holds one weld record as a Prism bindable object that SQLite stores under an auto-incremented
 * Id. Most setters go through SetProperty so bound views hear of changes. Setters whose values
 * feed a derived property also raise that property's name. The five Meteo flags raise
 * MeteoIsValid, the three Aspect flags raise ConformeIsValid, Etat_fait and Etat_annule raise
 * ReleaseCancelIsValid, and the five Loc_ parts raise Par_localization. Two setters also write
 * other fields: Mode_soudage adjusts Lacune and Identification_soudure, and Date_soudure rewrites
 * Date. FormulaireIsValid reads the current state and returns the required fields it finds empty
 * or unset.
 */
using System;
using System.Collections.Generic;

using SQLite;
using Prism.Mvvm;
using Prism.Navigation;

namespace ALROLIN.Models
{
    public class SoudureSQL : BindableBase
    {

        /// <summary>
        /// SQLite assigns Id on insert because of AutoIncrement, so a record that has not been
        /// stored yet still holds the int default of 0.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string uuid { get; set; }

        private int par_chantier_id;
        /// <summary>
        /// Zero means no worksite has been chosen; FormulaireIsValid reports Par_chantier_id as
        /// long as it stays 0.
        /// </summary>
        public int Par_chantier_id
        {
            get => par_chantier_id;
            set => SetProperty(ref par_chantier_id, value);
        }


        public int User_id { get; set; }

        public int Par_intervention_id { get; set; }

        public int Aspect { get; set; }

        /// <summary>
        /// The string backing fields checked by FormulaireIsValid start as "" rather than null.
        /// That method reads .Length on them without a null check, so they must stay non-null.
        /// </summary>
        private string charge = "";
        public string Charge
        {
            get => charge;
            set => SetProperty(ref charge, value);
        }

        /// <summary>
        /// Only the Date_soudure setter writes this string. The date_soudure initializer bypasses
        /// that setter, so Date stays null until Date_soudure is assigned or Date is set directly.
        /// </summary>
        public string Date { get; set; }

        public long Date_ticks { get; set; }

        private int journuit;
        public int Journuit
        {
            get => journuit;
            set => SetProperty(ref journuit, value);
        }

        private string horaire_debut = "";
        public string Horaire_debut
        {
            get => horaire_debut;
            set => SetProperty(ref horaire_debut, value);
        }


        private string horaire_fin = "";
        public string Horaire_fin
        {
            get => horaire_fin;
            set => SetProperty(ref horaire_fin, value);
        }


        private string heurepriseposte = "";
        public string Heurepriseposte
        {
            get => heurepriseposte;
            set => SetProperty(ref heurepriseposte, value);
        }


        /// <summary>
        /// These decision fields are plain properties. They raise no change notification, and
        /// FormulaireIsValid does not check them.
        /// </summary>
        public string Date_decision_client { get; set; }

        public string Date_decision_etf { get; set; }

        public string Decision_client { get; set; }

        public string Decision_etf { get; set; }

        private string defaut = "";
        public string Defaut
        {
            get => defaut;
            set => SetProperty(ref defaut, value);
        }

        private string _identification_soudure = "";
        public string Identification_soudure
        {
            get => _identification_soudure;
            set => SetProperty(ref _identification_soudure, value);
        }

        private string lacune = "";
        public string Lacune
        {
            get => lacune;
            set => SetProperty(ref lacune, value);
        }

        /// <summary>
        /// After storing its flag, each weather setter re-raises MeteoIsValid so a view bound to
        /// that derived string reads it again. The five flags are independent, and any number of
        /// them may be true at once.
        /// </summary>
        private bool meteo_gel;
        public bool Meteo_gel
        {
            get => meteo_gel;
            set
            {
                SetProperty(ref meteo_gel, value);
                RaisePropertyChanged("MeteoIsValid");
            }
        }

        private bool meteo_neige;
        public bool Meteo_neige
        {
            get => meteo_neige;
            set
            {
                SetProperty(ref meteo_neige, value);
                RaisePropertyChanged("MeteoIsValid");
            }
        }

        private bool meteo_nuages;
        public bool Meteo_nuages
        {
            get => meteo_nuages;
            set
            {
                SetProperty(ref meteo_nuages, value);
                RaisePropertyChanged("MeteoIsValid");
            }
        }

        private bool meteo_pluie;
        public bool Meteo_pluie
        {
            get => meteo_pluie;
            set
            {
                SetProperty(ref meteo_pluie, value);
                RaisePropertyChanged("MeteoIsValid");
            }
        }

        private bool meteo_soleil;
        public bool Meteo_soleil
        {
            get => meteo_soleil;
            set
            {
                SetProperty(ref meteo_soleil, value);
                RaisePropertyChanged("MeteoIsValid");
            }
        }

        private string moule = "";
        public string Moule
        {
            get => moule;
            set => SetProperty(ref moule, value);
        }

        private string nuance = "";
        public string Nuance
        {
            get => nuance;
            set => SetProperty(ref nuance, value);
        }

        private string obs = "";
        public string Obs
        {
            get => obs;
            set => SetProperty(ref obs, value);
        }

        private string procede = "";
        public string Procede
        {
            get => procede;
            set => SetProperty(ref procede, value);
        }

        private string profil = "";
        public string Profil
        {
            get => profil;
            set => SetProperty(ref profil, value);
        }

        /// <summary>
        /// Unlike the int TemperatureAmbiante and TemperatureRail further down, these string
        /// temperatures are plain properties that raise no change notification and are not
        /// validated.
        /// </summary>
        public string Temperature { get; set; } = "";

        public string Temperature_rail { get; set; } = "";

        private string trait = "";
        public string Trait
        {
            get => trait;
            set => SetProperty(ref trait, value);
        }

        private string type_soudure = "";
        public string Type_soudure
        {
            get => type_soudure;
            set => SetProperty(ref type_soudure, value);
        }

        /// <summary>
        /// Verin, Flag_sent and Etat are plain properties that raise no change notification.
        /// </summary>
        public bool Verin { get; set; }

        public bool Flag_sent { get; set; }

        /// <summary>
        /// Par_chantier, Par_intervention and User_name start as null rather than "", and
        /// FormulaireIsValid does not check them.
        /// </summary>
        private string par_chantier;
        public string Par_chantier
        {
            get => par_chantier;
            set => SetProperty(ref par_chantier, value);
        }

        private string par_Intervention;
        public string Par_intervention
        {
            get => par_Intervention;
            set => SetProperty(ref par_Intervention, value);
        }

        /// <summary>
        /// The getter ignores the stored field and joins the five Loc_ parts with "/". For example,
        /// ligne "L1", numligne "2", voie "V", file "F" and pk "10" give "L1/2/V/F/10". When all
        /// parts are empty the result is "////".
        /// </summary>
        private string par_localization = "";
        public string Par_localization
        {
            get => $"{Loc_ligne}/{Loc_numligne}/{Loc_voie}/{Loc_file}/{Loc_pk}";
            set => SetProperty(ref par_localization, value);
        }

        private string user_name;
        public string User_name
        {
            get => user_name;
            set => SetProperty(ref user_name, value);
        }



        /// <summary>
        /// Each Loc_ setter also raises Par_localization, because that getter is built from these
        /// five parts.
        /// </summary>
        private string loc_ligne = "";
        public string Loc_ligne
        {
            get => loc_ligne;
            set
            {
                SetProperty(ref loc_ligne, value);
                RaisePropertyChanged("Par_localization");
            }
        }


        private string loc_numligne = "";
        public string Loc_numligne
        {
            get => loc_numligne;
            set
            {
                SetProperty(ref loc_numligne, value);
                RaisePropertyChanged("Par_localization");
            }
        }

        private string loc_voie = "";
        public string Loc_voie
        {
            get => loc_voie;
            set
            {
                SetProperty(ref loc_voie, value);
                RaisePropertyChanged("Par_localization");
            }
        }


        private string loc_file = "";
        public string Loc_file
        {
            get => loc_file;
            set
            {
                SetProperty(ref loc_file, value);
                RaisePropertyChanged("Par_localization");
            }
        }

        private string loc_pk = "";
        public string Loc_pk
        {
            get => loc_pk;
            set
            {
                SetProperty(ref loc_pk, value);
                RaisePropertyChanged("Par_localization");
            }
        }

        public long Date_sent_ticks { get; set; }

        /// <summary>
        /// Starts as "SA", the mode that brings in the extra SA-only checks in FormulaireIsValid.
        /// Changing the mode also rewrites dependent fields, as handled below.
        /// </summary>
        private string _mode_soudage = "SA";
        public string Mode_soudage
        {
            get => _mode_soudage;
            set
            {
                SetProperty(ref _mode_soudage, value);
                // These assignments run after SetProperty whatever it returns. So setting "SE"
                // again still overwrites Lacune with "4" and Identification_soudure with "SE",
                // even when the mode was already "SE".
                if (Mode_soudage == "SE")
                {
                    Lacune = "4";
                    Identification_soudure = "SE";
                }
                else
                {
                    // Leaving SE clears the identification only if it still holds the automatic
                    // "SE", so an identification typed by the user survives. Lacune keeps whatever
                    // value it had, including a "4" set by SE mode.
                    if (Identification_soudure == "SE")
                        Identification_soudure = "";
                }
            }
        }

        private string procede_soudage = "";
        public string Procede_soudage
        {
            get => procede_soudage;
            set => SetProperty(ref procede_soudage, value);
        }

        public int Etat { get; set; }

        /// <summary>
        /// FormulaireIsValid requires NumSE only while Mode_soudage is "SE".
        /// </summary>
        private string numSE = "";
        public string NumSE
        {
            get => numSE;
            set => SetProperty(ref numSE, value);
        }

        private string traitApres = "";
        public string TraitApres
        {
            get => traitApres;
            set => SetProperty(ref traitApres, value);
        }

        private string usure = "";
        public string Usure
        {
            get => usure;
            set => SetProperty(ref usure, value);
        }

        private bool presse;
        public bool Presse
        {
            get => presse;
            set => SetProperty(ref presse, value);
        }

        private string nuance_About_1 = "";
        public string Nuance_About_1
        {
            get => nuance_About_1;
            set => SetProperty(ref nuance_About_1, value);
        }

        private string nuance_About_2 = "";
        public string Nuance_About_2
        {
            get => nuance_About_2;
            set => SetProperty(ref nuance_About_2, value);
        }

        private string profil_About_1 = "";
        public string Profil_About_1
        {
            get => profil_About_1;
            set => SetProperty(ref profil_About_1, value);
        }

        private string profil_About_2 = "";
        public string Profil_About_2
        {
            get => profil_About_2;
            set => SetProperty(ref profil_About_2, value);
        }

        private string equerre_About_1 = "";
        public string Equerrage_About_1
        {
            get => equerre_About_1;
            set => SetProperty(ref equerre_About_1, value);
        }

        private string equerrage_About_2 = "";
        public string Equerrage_About_2
        {
            get => equerrage_About_2;
            set => SetProperty(ref equerrage_About_2, value);
        }

        private bool _isValid;
        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        public bool Deleted { get; set; }

        /// <summary>
        /// Starts at the moment the object is created. Assign it through the property so Date is
        /// kept in step.
        /// </summary>
        private DateTime date_soudure = DateTime.Now;
        public DateTime Date_soudure
        {
            get => date_soudure;
            set
            {
                SetProperty(ref date_soudure, value);
                // Pads the year to four digits and the month and day to two, giving a yyyy-MM-dd
                // string whose text order matches date order.
                Date = $"{date_soudure.Year:D4}-{date_soudure.Month:D2}-{date_soudure.Day:D2}";
            }
        }

        private bool etatjournuit;
        public bool Etatjournuit
        {
            get => etatjournuit;
            set => SetProperty(ref etatjournuit, value);
        }

        /// <summary>
        /// Both temperatures default to 20, and FormulaireIsValid does not check them.
        /// </summary>
        private int temperatureAmbiante = 20;
        public int TemperatureAmbiante
        {
            get => temperatureAmbiante;
            set => SetProperty(ref temperatureAmbiante, value);
        }


        private int temperatureRail = 20;
        public int TemperatureRail
        {
            get => temperatureRail;
            set => SetProperty(ref temperatureRail, value);
        }


        private bool aspect_conforme;
        public bool Aspect_conforme
        {
            get => aspect_conforme;
            set
            {
                SetProperty(ref aspect_conforme, value);
                RaisePropertyChanged("ConformeIsValid");

            }
        }

        private bool aspect_nonconforme;
        public bool Aspect_nonconforme
        {
            get => aspect_nonconforme;
            set
            {
                SetProperty(ref aspect_nonconforme, value);
                RaisePropertyChanged("ConformeIsValid");

            }
        }

        private bool aspect_defectueuse;
        public bool Aspect_defectueuse
        {
            get => aspect_defectueuse;
            set
            {
                SetProperty(ref aspect_defectueuse, value);
                RaisePropertyChanged("ConformeIsValid");
            }
        }

        /// <summary>
        /// Returns "OK" when at least one of the three aspect flags is set, and "" otherwise. The
        /// flags are not exclusive, so two checked aspects still give "OK".
        /// </summary>
        public string ConformeIsValid
        {
            get
            {
                if (Aspect_conforme || Aspect_nonconforme || Aspect_defectueuse)
                {
                    return "OK";
                }
                else
                {
                    return "";
                }
            }
        }

        private bool etat_fait;
        public bool Etat_fait
        {
            get => etat_fait;
            set
            {
                SetProperty(ref etat_fait, value);
                RaisePropertyChanged("ReleaseCancelIsValid");

            }
        }


        private bool etat_annule;
        public bool Etat_annule
        {
            get => etat_annule;
            set
            {
                SetProperty(ref etat_annule, value);
                RaisePropertyChanged("ReleaseCancelIsValid");

            }
        }

        /// <summary>
        /// Returns "OK" only when exactly one of done and cancelled is set. Both set, or neither
        /// set, gives "".
        /// </summary>
        public string ReleaseCancelIsValid
        {
            get
            {
                if (Etat_fait == Etat_annule)
                {
                    return "";
                }
                else
                {
                    return "OK";
                }
            }
        }


        /// <summary>
        /// Returns "OK" when any one of the five weather flags is set, and "" when none are.
        /// </summary>
        public string MeteoIsValid
        {
            get
            {
                if (!Meteo_gel && !Meteo_neige && !Meteo_nuages && !Meteo_pluie && !Meteo_soleil)
                {
                    return "";
                }
                else
                {
                    return "OK";
                }
            }
        }



        /// <summary>
        /// Checks the required fields in a fixed order and returns one ItemControl per failure; an
        /// empty list means the form is complete. Each failure also raises PropertyChanged for the
        /// field's name so bound views can show the error state. Nothing is written to the record.
        /// </summary>
        public List<ItemControl> FormulaireIsValid()
        {
            List<ItemControl> itemControlList = new List<ItemControl>();

            // A worksite id of 0 counts as missing.
            if (Par_chantier_id == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Par_chantier_id", TextUser = "Chantier" });
                RaisePropertyChanged("Par_chantier_id");
            }

            // In SE mode, a weld number is required in addition to the common fields.
            if (Mode_soudage == "SE")
            {
                if (NumSE.Length == 0)
                {
                    itemControlList.Add(new ItemControl { FieldName = "NumSE", TextUser = "Numéro SE" });
                    RaisePropertyChanged("NumSE");
                }

            }

            // In SE mode the Mode_soudage setter fills this with "SE", so the check passes without
            // user input.
            if (Identification_soudure.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Identification_soudure", TextUser = "Identification soudure" });
                RaisePropertyChanged("Identification_soudure");
            }

            if (Horaire_debut.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Horaire_debut", TextUser = "Horaire début" });
                RaisePropertyChanged("Horaire_debut");
            }

            if (Horaire_fin.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Horaire_fin", TextUser = "Horaire fin" });
                RaisePropertyChanged("Horaire_fin");
            }

            if (Heurepriseposte.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Heurepriseposte", TextUser = "Heure prise de poste" });
                RaisePropertyChanged("Heurepriseposte");
            }

            if (Loc_ligne.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Loc_ligne", TextUser = "Localisation ligne" });
                RaisePropertyChanged("Loc_ligne");
            }

            if (Loc_numligne.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Loc_numligne", TextUser = "Numéro ligne" });
                RaisePropertyChanged("Loc_numligne");
            }

            if (Loc_voie.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Loc_voie", TextUser = "Voie" });
                RaisePropertyChanged("Loc_voie");
            }

            if (Loc_file.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Loc_file", TextUser = "File" });
                RaisePropertyChanged("Loc_file");
            }

            if (Loc_pk.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Loc_pk", TextUser = "PK" });
                RaisePropertyChanged("Loc_pk");
            }

            // Uses the same condition as MeteoIsValid, so the failure is reported under that
            // derived property's name.
            if (!Meteo_gel && !Meteo_neige && !Meteo_nuages && !Meteo_pluie && !Meteo_soleil)
            {
                itemControlList.Add(new ItemControl { FieldName = "MeteoIsValid", TextUser = "Météo" });
                RaisePropertyChanged("MeteoIsValid");
            }

            // Mode_soudage defaults to "SA", so this fails only after an empty string has been
            // assigned.
            if (Mode_soudage.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Mode_soudage", TextUser = "Mode soudage" });
                RaisePropertyChanged("Mode_soudage");
            }

            // SE mode sets Lacune to "4", so this check can only fail outside that mode.
            if (Lacune.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Lacune", TextUser = "Lacune" });
                RaisePropertyChanged("Lacune");
            }

            if (Profil.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Profil", TextUser = "Profil" });
                RaisePropertyChanged("Profil");
            }

            if (Nuance.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Nuance", TextUser = "Nuance" });
                RaisePropertyChanged("Nuance");
            }

            if (Equerrage_About_1.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Equerrage_About_1", TextUser = "Equerrage about 1" });
                RaisePropertyChanged("Equerrage_About_1");
            }

            if (Equerrage_About_2.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Equerrage_About_2", TextUser = "Equerrage about 2" });
                RaisePropertyChanged("Equerrage_About_2");
            }

            if (Nuance_About_1.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Nuance_About_1", TextUser = "Nuance about 1" });
                RaisePropertyChanged("Nuance_About_1");
            }

            if (Nuance_About_2.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Nuance_About_2", TextUser = "Nuance about 2" });
                RaisePropertyChanged("Nuance_About_2");
            }

            if (Profil_About_1.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Profil_About_1", TextUser = "Profil about 1" });
                RaisePropertyChanged("Profil_About_1");
            }

            if (Profil_About_2.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Profil_About_2", TextUser = "Profil about 2" });
                RaisePropertyChanged("Profil_About_2");
            }

           
            // Reported under ConformeIsValid; any single aspect flag is enough to pass.
            if (!Aspect_conforme && !Aspect_nonconforme && !Aspect_defectueuse)
            {
                itemControlList.Add(new ItemControl { FieldName = "ConformeIsValid", TextUser = "Aspect" });
                RaisePropertyChanged("ConformeIsValid");
            }

            if (Obs.Length == 0)
            {
                itemControlList.Add(new ItemControl { FieldName = "Obs", TextUser = "Commentaires" });
                RaisePropertyChanged("Obs");
            }


            // Fails when done and cancelled are both set or both clear, the same rule
            // ReleaseCancelIsValid applies.
            if (Etat_annule == Etat_fait)
            {
                itemControlList.Add(new ItemControl { FieldName = "ReleaseCancelIsValid", TextUser = "Etat" });
                RaisePropertyChanged("ReleaseCancelIsValid");
            }

            // These eight fields are required only in "SA" mode; "SE" or any other mode skips
            // them. For example, an SE record with an empty NumSE lists NumSE but not Charge or
            // Moule.
            if (Mode_soudage == "SA")
            {

                if (Charge.Length == 0)
                {
                    itemControlList.Add(new ItemControl { FieldName = "Charge", TextUser = "Charge" });
                    RaisePropertyChanged("Charge");
                }


                if (Moule.Length == 0)
                {
                    itemControlList.Add(new ItemControl { FieldName = "Moule", TextUser = "Moule" });
                    RaisePropertyChanged("Moule");
                }

                if (Type_soudure.Length == 0)
                {
                    itemControlList.Add(new ItemControl { FieldName = "Type_soudure", TextUser = "Type soudure" });
                    RaisePropertyChanged("Type_soudure");
                }

                if (Procede_soudage.Length == 0)
                {
                    itemControlList.Add(new ItemControl { FieldName = "Procede_soudage", TextUser = "Procédé soudage" });
                    RaisePropertyChanged("Procede_soudage");
                }

                if (Defaut.Length == 0)
                {
                    itemControlList.Add(new ItemControl { FieldName = "Defaut", TextUser = "Défaut" });
                    RaisePropertyChanged("Defaut");
                }


                if (Trait.Length == 0)
                {
                    itemControlList.Add(new ItemControl { FieldName = "Trait", TextUser = "Trait" });
                    RaisePropertyChanged("Trait");
                }

                if (TraitApres.Length == 0)
                {
                    itemControlList.Add(new ItemControl { FieldName = "TraitApres", TextUser = "Trait après" });
                    RaisePropertyChanged("TraitApres");
                }

                if (Usure.Length == 0)
                {
                    itemControlList.Add(new ItemControl { FieldName = "Usure", TextUser = "Usure" });
                    RaisePropertyChanged("Usure");
                }

            }

            // The list keeps the order of the checks above, with the common fields first and the
            // SA-only fields last.
            return itemControlList;
        }


    }
}
