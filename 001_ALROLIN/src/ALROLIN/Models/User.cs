namespace ALROLIN.Models
{
    /// <summary>
    /// Utilisateur tel que le serveur l'envoie (users/index2json.json)
    /// </summary>
    public class User
    {
        public int id { get; set; }
        public string nom { get; set; }
        public string prenom { get; set; }
        public string email { get; set; }
        public string encrypted_password { get; set; }
        public string poincon { get; set; }
    }
}
