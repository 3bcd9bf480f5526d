/*
 * Defines two SQLite row types: a worksite, and an intervention that refers to a worksite through
 * Chantier_id and to a user through User_id. Both primary keys are plain ints without
 * AutoIncrement, so whoever inserts a row supplies the key.
 */
using SQLite;
using Newtonsoft.Json;

namespace ALROLIN.Models
{
    /// <summary>
	/// Projet dans lequel chantier s'execute
	/// </summary>
    public class ChantierSQL
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Client { get; set; }

        public string Code { get; set; }

        public bool Cloture { get; set; }

        public string Lieu { get; set; }

        public int Annee { get; set; }

        public string Nom { get; set; }

        public string Display { get; set; }

        /// <summary>
        /// Lets a worksite be shown directly as its Display text; this returns null while Display
        /// is unset.
        /// </summary>
        public override string ToString()
        {
            return Display;
        }
    }

    public class InterventionSQL
    {

        [PrimaryKey]
        public int Id { get; set; }
        public int Chantier_id { get; set; }
        public int User_id { get; set; }
        public string Contact_nom { get; set; }
        public string Contact_tel { get; set; }
        public string Date { get; set; }
        public string Horaires { get; set; }
        public string Kits { get; set; }
        public string Kits_qte { get; set; }
        public string Obs { get; set; }
        public int Periode { get; set; }
        public int Semaine { get; set; }
        public string Display { get; set; }
    }
}
