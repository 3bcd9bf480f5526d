/*
 * Contract for opening a SQLite connection to a database chosen by name.
 */
using SQLite;

namespace ALROLIN.Interface
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection(string name);
    }
}
