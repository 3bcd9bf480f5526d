/*
 * SQLite user row keyed by a caller-supplied Id (no AutoIncrement), holding e-mail, last and first
 * names, Poincon and an encrypted_password string.
 */
using SQLite;

namespace ALROLIN.Models
{
    public class UserSQL
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string EMail { get; set; }

        public string Nom { get; set; }

        public string encrypted_password { get; set; }

        public string Poincon { get; set; }

        public string Prenom { get; set; }
    }

    }
