/*
 * SQLite row storing raw photo bytes, keyed by an auto-incremented Id, alongside a uuid string.
 */
using Prism.Mvvm;

using SQLite;

namespace ALROLIN.Models
{
    public class PhotoSQL : BindableBase
    {
        [PrimaryKey,AutoIncrement] 
        public int Id { get; set; }

        public string uuid { get; set; }
        public byte[] photo { get; set; }

    }
}
