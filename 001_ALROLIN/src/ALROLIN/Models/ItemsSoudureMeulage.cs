/*
 * Plain record holding weld identification and location strings, a sent flag with its send date, a
 * view flag and an operation timestamp. It has no SQLite attributes and raises no change
 * notifications.
 */
using System;
namespace ALROLIN.Models
{
    public class ItemsSoudureMeulage
    {
        public int id { get; set; }
        
        public String TypeItem { get; set; }

        public string SM { get; set; }

        public string Date { get; set; }

        public string Par_chantier { get; set; }

        public string Par_intervention { get; set; }

        public string Par_localization { get; set; }

        public string Identification_soudure { get; set; }

        public string Loc_pk { get; set; }
        public bool Flag_sent { get; set; }

        public string DateSent { get; set; }
        public DateTime DateOperation { get; set; }

        public bool ViewItemMeulage { get; set; }
    }
}
