namespace ALROLIN.Models
{
    /// <summary>
    /// Chantier tel que le serveur l'envoie (chantiers/index2json.json)
    /// </summary>
    public class Chantier
    {
        public int id { get; set; }
        public string nom { get; set; }
        public string client { get; set; }
        public bool cloture { get; set; }
        public string code { get; set; }
        public string lieu { get; set; }
        public int annee { get; set; }
    }
}
