/*
 * Holds the app's shared static state: the server address and login, cached arrays of users, works
 * areas, interventions and local welds and grindings, the signed-in user's details, the SQLite
 * connection, per-category sync timestamps and the currently selected weld and grinding records.
 * Get_CurrentUser reads the user row matching user_id from db, so db must be open before it is
 * called with an id set.
 */
using System.Net.Http;
using System.Linq;

using SQLite;

using ALROLIN.Helpers;
using Xamarin.Forms;
using ALROLIN.UserControls;

namespace ALROLIN.Models
{
    static class ALROLIN_Client
    {
        public const string FILE_CONFIG = "ZENLERIX_Client.cfg";

        public const string PROP_SERVER = "server=";

        /* Server url, user name, user password */
        public static string serverurl = "https://api.example/";
        public static string loginuser = "tablette";
        public static string loginpass = "<PASSWORD>";

        /* Data structure of users, works areas, interventions, welds, grindings */
        public static User[] datausers = null;
        public static Chantier[] datachantiers = null;
        public static Intervention[] datainterventions = null;
        public static Soudure[] datasoudures_local = null;
        public static Meulage[] datameulages_local = null;

        /* Current user data */
        public static string datadir = null;
        public static string user_name = null;
        public static string useremail = null;
        public static string userpassword = null;
        /// <summary>
        /// A value of -1 means no user is set, and Get_CurrentUser then returns null without
        /// touching db.
        /// </summary>
        public static int user_id = -1;

        /* The SQLLite database object */
        public static SQLiteConnection db;

        /* Sync timestamps for users, works areas, interventions, images */
        public static long tstampusers = 0;
        public static long tstampchantiers = 0;
        public static long tstampinterventions = 0;
        public static long tstampimages = 0;

        /// <summary>
        /// Untyped lists, so the element type is not checked when items are added or read.
        /// </summary>
        public static System.Collections.ArrayList listsoudures = null;
        public static System.Collections.ArrayList listmeulages = null;

        public static Soudure cursoudure = null;
        public static SoudureSQL cursoudureSQL = null;
        public static MeulageSQL curmeulageSQL = null;

        public static UserSQL Get_CurrentUser()
        {
            if (user_id != -1)
            {
                // Returns null when no row has this Id.
                return db.Table<UserSQL>().Where(u => u.Id == user_id).FirstOrDefault();
            }
            return null;
        }

    }
}
