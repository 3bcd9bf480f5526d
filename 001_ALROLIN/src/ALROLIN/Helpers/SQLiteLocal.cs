using System;
using System.IO;
using ALROLIN.Helpers;
using ALROLIN.Interface;
using SQLite;
using Xamarin.Forms;

[assembly: Dependency(typeof(SQLiteLocal))]
namespace ALROLIN.Helpers
{
    /// <summary>
    /// Base de données SQLite dans le dossier local de l'application
    /// </summary>
    public class SQLiteLocal : ISQLite
    {
        public SQLiteConnection GetConnection(string name)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return new SQLiteConnection(Path.Combine(folder, name + ".db3"));
        }
    }
}
