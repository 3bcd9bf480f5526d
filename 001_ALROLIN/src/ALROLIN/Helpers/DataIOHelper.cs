/*
 * Keeps the app's local SQLite store in step with the server and sends field records back to it.
 * ReadDataAsync drives the download side: it compares each stored timestamp with the one the
 * server publishes, and only on a difference does it pull users or chantiers, or start the image
 * download. The timestamps live in ALROLIN_Client fields and persist through a small key=value
 * file. Setup order matters: SetDataDirectory and LoadConfig supply datadir and serverurl, and
 * createDatabase opens the shared connection ALROLIN_Client.db that every table method uses. The
 * Send methods post soudure and meulage rows, either as multipart requests with the stored photo
 * or as URL-encoded forms.
 */
using ALROLIN.Interface;
using ALROLIN.Models;
using Newtonsoft.Json;
using RestSharp;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALROLIN.Helpers
{
    /// <summary>
    /// Static helper gathering file, database and HTTP operations; all shared state sits in static
    /// fields of ALROLIN_Client, so calls from anywhere see the same connection, paths and
    /// timestamps.
    /// </summary>
    class DataIOHelper
    {
        /// <summary>
        /// Sentinel id for CreateUrl: with this value the "/id" segment is left out, so the URL
        /// targets the whole collection instead of one record.
        /// </summary>
        public const int ID_ALL = -1;

        /// <summary>
        /// Server path segments; ReadDataAsync passes them to ReadInetTimestamp, which appends
        /// "/updated_at.txt" to each.
        /// </summary>
        public const string PATH_USERS = "users";
        public const string PATH_CHANTIERS = "chantiers";
        public const string PATH_INTERVENTIONS = "interventions";
        /// <summary>
        /// The image timestamp is read under this segment, so a change there triggers the image
        /// download.
        /// </summary>
        public const string PATH_IMAGES = "admin";
        public const string PATH_LOCAL_SOUDURES = "soudures_local";
        public const string PATH_LOCAL_MEULAGES = "meulages_local";
        /// <summary>
        /// Folder name under the user's application data directory; SetDataDirectory creates it and
        /// stores the full path in ALROLIN_Client.datadir.
        /// </summary>
        public const string PATH_DIR_DATA = "ALROLIN_Client";
        public const string PATH_FILE_TIMESTAMPS = "timestamps";

        /// <summary>
        /// Line prefixes in the timestamps file; WriteTimestamps writes them with the value
        /// appended, and LoadTimestamps matches lines against them with StartsWith.
        /// </summary>
        public const string PROP_USERS = "users=";
        public const string PROP_CHANTIERS = "chantiers=";
        public const string PROP_INTERVENTIONS = "interventions=";
        public const string PROP_IMAGES = "images=";

        public const string PATH_IMAGE_PROFILS = "images/Soudure_Profils.png";
        public const string PATH_IMAGE_NUANCES = "images/Soudure_Nuances.png";
        public const string PATH_IMAGE_IDENTIFICATION = "images/Identification.png";
        public const string PATH_IMAGE_PROCEDES = "images/Procedes.png";
        public const string PATH_IMAGE_DEFAUTS = "images/Defauts_metalo.png";

        /// <summary>
        /// Bare file names that the GetImgPath methods combine with datadir to give the local
        /// location of each reference image.
        /// </summary>
        public const string FILE_IMAGE_PROFILS = "Soudure_Profils.png";
        public const string FILE_IMAGE_NUANCES = "Soudure_Nuances.png";
        public const string FILE_IMAGE_IDENTIFICATION = "Identification.png";
        public const string FILE_IMAGE_PROCEDES = "Procedes.png";
        public const string FILE_IMAGE_DEFAUTS = "Defauts_metalo.png";
        /// <summary>
        /// Reports whether the server answers at serverurl: a stream that opens counts as
        /// reachable, and any exception (no network, bad URL, null url, HTTP error) gives false;
        /// the body is never read, and disposing closes the stream.
        /// </summary>
        public static Boolean check_connection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (var stream = client.OpenRead(ALROLIN_Client.serverurl))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the connection named "ALROLIN_DATABASE" through the platform's ISQLite service and
        /// stores it in ALROLIN_Client.db, which every other database method here reads; it must
        /// run before them. Each CreateTable result is overwritten, so the value returned is only
        /// the one for MeulageSQL.
        /// </summary>
        public static CreateTableResult createDatabase()
        {
            ALROLIN_Client.db = DependencyService.Get<ISQLite>().GetConnection("ALROLIN_DATABASE");
            var r = ALROLIN_Client.db.CreateTable<UserSQL>();
            r = ALROLIN_Client.db.CreateTable<ChantierSQL>();
            r = ALROLIN_Client.db.CreateTable<SoudureSQL>();
            r = ALROLIN_Client.db.CreateTable<PhotoSQL>();
            r = ALROLIN_Client.db.CreateTable<MeulageSQL>();
            return r;
        }

        /// <summary>
        /// Stores a photo under a uuid by deleting the first existing row with that uuid and then
        /// inserting a new one. Repeated writes for one uuid therefore replace its photo rather
        /// than adding rows.
        /// </summary>
        public static void Write_photo(String _uuid, byte[] _photo)
        {
            var photo = ALROLIN_Client.db.Table<PhotoSQL>().Where(ph => ph.uuid == _uuid).FirstOrDefault();
            if (photo != null)
                ALROLIN_Client.db.Delete(photo);
            var newphoto = new PhotoSQL { uuid = _uuid, photo = _photo };
            ALROLIN_Client.db.Insert(newphoto);
        }

        /// <summary>
        /// Returns the photo bytes for a uuid, or null when no row matches; the Send methods rely
        /// on that null to decide whether to attach a file.
        /// </summary>
        public static byte[] get_photo(String _uuid)
        {
            return ALROLIN_Client.db.Table<PhotoSQL>().Where(ph => ph.uuid == _uuid).
                                       Select<PhotoSQL, byte[]>(ph => { return ph.photo; }).FirstOrDefault();
        }

        /// <summary>
        /// Removes the first photo row for the uuid; an unknown uuid does nothing.
        /// </summary>
        public static void Delete_photo(String _uuid)
        {
            var photo = ALROLIN_Client.db.Table<PhotoSQL>().Where(ph => ph.uuid == _uuid).FirstOrDefault();
            if (photo != null)
                ALROLIN_Client.db.Delete(photo);
        }
        /// <summary>
        /// Next soudure id is the largest existing Id plus one. DefaultIfEmpty makes an empty table
        /// yield 0, so the first id is 1; with ids 3 and 7 the result is 8. Gaps left by deleted
        /// rows are not reused below the maximum.
        /// </summary>
        public static int get_new_id_Soudure()
        {
            return ALROLIN_Client.db.Table<SoudureSQL>().Select(x => x.Id).DefaultIfEmpty().Max() + 1;
        }

        /// <summary>
        /// Same rule as get_new_id_Soudure, over the meulage table: empty table gives 1, ids 2 and
        /// 9 give 10.
        /// </summary>
        public static int get_new_id_Meulage()
        {
            return ALROLIN_Client.db.Table<MeulageSQL>().Select(x => x.Id).DefaultIfEmpty().Max() + 1;
        }
        /// <summary>
        /// Builds datadir from the platform's ApplicationData folder and PATH_DIR_DATA, and creates
        /// the folder if missing; the image path helpers, config and timestamp files all depend on
        /// it, so it must run first.
        /// </summary>
        public static void SetDataDirectory()
        {
            ALROLIN_Client.datadir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), PATH_DIR_DATA);
            if (!Directory.Exists(ALROLIN_Client.datadir))
            {
                Directory.CreateDirectory(ALROLIN_Client.datadir);
            }
        }

        /// <summary>
        /// Copies the stream from its current position to the end into a new byte array; the input
        /// stream is not closed here.
        /// </summary>
        public static byte[] streamToByteArray(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Each GetImgPath method only joins datadir with a fixed file name; it does not check that
        /// the file exists.
        /// </summary>
        public static String GetImgPathProfils()
        {
            return Path.Combine(ALROLIN_Client.datadir, FILE_IMAGE_PROFILS);
        }
        public static String GetImgPathNuances()
        {
            return Path.Combine(ALROLIN_Client.datadir, FILE_IMAGE_NUANCES);
        }
        public static String GetImgPathIdentification()
        {
            return Path.Combine(ALROLIN_Client.datadir, FILE_IMAGE_IDENTIFICATION);
        }
        public static String GetImgPathProcedes()
        {
            return Path.Combine(ALROLIN_Client.datadir, FILE_IMAGE_PROCEDES);
        }
        public static String GetImgPathDefauts()
        {
            return Path.Combine(ALROLIN_Client.datadir, FILE_IMAGE_DEFAUTS);
        }
        /// <summary>
        /// Restores the four stored timestamps from the timestamps file into ALROLIN_Client. A
        /// missing file leaves the current values untouched, so ReadDataAsync then compares against
        /// whatever those fields already hold.
        /// </summary>
        public static void LoadTimestamps()
        {
            String path = Path.Combine(ALROLIN_Client.datadir, PATH_FILE_TIMESTAMPS);
            if (File.Exists(path))
            {
                //a timestamp file was produced after the last write of the local database
                //if there are changes in the server's database => the local database is dirty (its tables need to be updated)

                String[] tmtxt = File.ReadAllLines(path);

                for (int i = 0; i < tmtxt.Length; i += 1)
                {
                    // Lines with no '=' are skipped. For "users=42" the index of '=' is 5, the
                    // value starts at 6, and ts becomes 42.
                    int index = tmtxt[i].IndexOf('=');
                    if (index < 0) continue;
                    index += 1;
                    // The text after '=' must be a whole number; long.Parse throws on anything
                    // else, and nothing here catches it.
                    long ts = long.Parse(tmtxt[i].Substring(index));

                    // The key is matched by prefix after parsing, so a line with a well-formed
                    // number but an unknown key is parsed and then ignored.
                    if (tmtxt[i].StartsWith(PROP_USERS))
                    {
                        ALROLIN_Client.tstampusers = ts;
                    }
                    else if (tmtxt[i].StartsWith(PROP_CHANTIERS))
                    {
                        ALROLIN_Client.tstampchantiers = ts;
                    }
                    else if (tmtxt[i].StartsWith(PROP_INTERVENTIONS))
                    {
                        ALROLIN_Client.tstampinterventions = ts;
                    }
                    else if (tmtxt[i].StartsWith(PROP_IMAGES))
                    {
                        ALROLIN_Client.tstampimages = ts;
                    }
                }
            }
        }
        /// <summary>
        /// Reads the config file in datadir and takes the server address from any line starting
        /// with PROP_SERVER; when several lines match, the last one wins. A missing file leaves
        /// serverurl as it was.
        /// </summary>
        public static void LoadConfig()
        {
            String path = Path.Combine(ALROLIN_Client.datadir, ALROLIN_Client.FILE_CONFIG);
            if (File.Exists(path))
            {
                String[] cfgtxt = File.ReadAllLines(path);

                for (int i = 0; i < cfgtxt.Length; i += 1)
                {
                    if (cfgtxt[i].StartsWith(ALROLIN_Client.PROP_SERVER))
                    {
                        // Everything after the prefix, trimmed of surrounding whitespace, becomes
                        // serverurl; the other methods append paths to it directly.
                        ALROLIN_Client.serverurl = cfgtxt[i].Substring(ALROLIN_Client.PROP_SERVER.Length).Trim();
                    }
                }
            }
        }
        /// <summary>
        /// Rewrites the whole timestamps file (append is false) with one "key=value" line per
        /// table, in the format LoadTimestamps reads back.
        /// </summary>
        public static void WriteTimestamps()
        {
            var writer = new StreamWriter(Path.Combine(ALROLIN_Client.datadir, PATH_FILE_TIMESTAMPS), false);
            writer.WriteLine(PROP_USERS + ALROLIN_Client.tstampusers.ToString());
            writer.WriteLine(PROP_CHANTIERS + ALROLIN_Client.tstampchantiers.ToString());
            writer.WriteLine(PROP_INTERVENTIONS + ALROLIN_Client.tstampinterventions.ToString());
            writer.WriteLine(PROP_IMAGES + ALROLIN_Client.tstampimages.ToString());
            // Flush then Close so the file is complete on disk before the method returns.
            writer.Flush();
            writer.Close();
        }
        /// <summary>
        /// Removing the file makes the next LoadTimestamps find nothing; values already held in
        /// ALROLIN_Client are not reset here.
        /// </summary>
        public static void DeleteTimestamps()
        {
            String path = Path.Combine(ALROLIN_Client.datadir, PATH_FILE_TIMESTAMPS);
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Refreshes local data from the server in a fixed order: users, then chantiers, then
        /// images. Each step runs only while TryInet is still true, so a failed user download skips
        /// the chantier and image steps. The result is false when no server address is set, no
        /// network is reported, or a download failed. Otherwise it is true, including when no table
        /// had changed.
        /// </summary>
        public async static Task<Boolean> ReadDataAsync()
        {
            Boolean TryInet = false;
            Boolean TSDirty = false;
            // TryInet only becomes true once both a server url and a network interface are
            // present; otherwise nothing is contacted and false is returned.
            if (ALROLIN_Client.serverurl != null && NetworkInterface.GetIsNetworkAvailable())
            {
                TryInet = true;
                // ReadInetTimestamp returns 0 on any error, and that 0 is compared like a real
                // stamp: with a stored stamp of 0 nothing is fetched, otherwise a download is
                // attempted.
                long TStamp = ReadInetTimestamp(PATH_USERS);
                if (TStamp != ALROLIN_Client.tstampusers)
                {
                    // Il ya eu des changements dans la base distante des users
                    TryInet = await ReadInetDataUsersAsync();
                    if (TryInet)
                    {
                        //on enregistre la derniere date de la derniere lecture
                        ALROLIN_Client.tstampusers = TStamp;
                        TSDirty = true;
                    }
                }
                if (TryInet)
                {
                    TStamp = ReadInetTimestamp(PATH_CHANTIERS);
                    if (TStamp != ALROLIN_Client.tstampchantiers)
                    {
                        // Il ya eu des changements dans la base distante des chantier
                        TryInet = await ReadInetDataChantiersAsync();
                        if (TryInet)
                        {
                            //on enregistre la derniere date de la derniere lecture
                            ALROLIN_Client.tstampchantiers = TStamp;
                            TSDirty = true;
                        }
                    }
                }
                if (TryInet)
                {
                    TStamp = ReadInetTimestamp(PATH_IMAGES);
                    if (TStamp != ALROLIN_Client.tstampimages)
                    {
                        // Images download on a separate thread that is not awaited; the image
                        // stamp is recorded at once, so this method neither waits for nor learns
                        // the outcome of the download.
                        ImageDownloader download = new ImageDownloader();
                        Thread t = new Thread(new ThreadStart(download.DownloadImages));
                        t.Start();
                        //on enregistre la derniere date de la derniere lecture
                        ALROLIN_Client.tstampimages = TStamp;
                        TSDirty = true;
                    }
                }

            }
            // The file is rewritten only when at least one stamp changed, so calls with nothing
            // new leave it untouched.
            if (TSDirty)
            {
                WriteTimestamps();
            }
            return TryInet;
        }

        /// <summary>
        /// Builds a JSON endpoint URL with no separator after serverurl, so serverurl has to end
        /// with its own slash. For server url S, CreateUrl("chantiers", 5) gives S +
        /// "chantiers/5.json", and with ID_ALL it gives S + "chantiers.json".
        /// </summary>
        public static String CreateUrl(String name, int id)
        {
            return ALROLIN_Client.serverurl + name + (id == ID_ALL ? "" : String.Format("/{0}", id)) + ".json";
        }
        /// <summary>
        /// Fetches "&lt;name&gt;/updated_at.txt" with the login credentials and parses its whole
        /// body as a long. A non-OK status, any exception, or a body that is not a number all give
        /// 0.
        /// </summary>
        public static long ReadInetTimestamp(String name)
        {
            String serverurl = ALROLIN_Client.serverurl + name + "/" + "updated_at.txt";
            try
            {
                HttpWebRequest httpReq = WebRequest.Create(serverurl) as HttpWebRequest;
                httpReq.Credentials = new NetworkCredential(ALROLIN_Client.loginuser, ALROLIN_Client.loginpass);
                using (var httpResponse = httpReq.GetResponse() as HttpWebResponse)
                {
                    if (httpResponse.StatusCode != HttpStatusCode.OK) return 0;
                    StreamReader reader = new StreamReader(httpResponse.GetResponseStream());
                    long timestamp = long.Parse(reader.ReadToEnd());
                    reader.Close();
                    return timestamp;
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Downloads the full user list and upserts each entry into UserSQL. Users missing from the
        /// server are not deleted locally. Returns false on a non-success status, on invalid JSON,
        /// or when the JSON is the literal null.
        /// </summary>
        public async static Task<Boolean> ReadInetDataUsersAsync()
        {
            var uri = CreateUrl("users/index2json", ID_ALL);
            String jsonresp;
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri);
                if (!response.IsSuccessStatusCode)
                    return false;
                jsonresp = await response.Content.ReadAsStringAsync();
            }
            List<User> usersinet;
            try
            {
                usersinet = JsonConvert.DeserializeObject<List<User>>(jsonresp);
            }
            catch (JsonException)
            {
                return false;
            }
            if (usersinet == null)
                return false;
            // Each server user becomes a UserSQL row; InsertOrReplace keeps one row per primary
            // key, so an existing user is overwritten with the server's values.
            foreach (User user in usersinet)
            {
                ALROLIN_Client.db.InsertOrReplace(new UserSQL
                {
                    Id = user.id,
                    Nom = user.nom,
                    encrypted_password = user.encrypted_password,
                    Poincon = user.poincon,
                    EMail = user.email,
                    Prenom = user.prenom
                });
            }
            return true;
        }

        /// <summary>
        /// Same flow as ReadInetDataUsersAsync, for chantiers; null JSON values and unknown JSON
        /// members are ignored instead of failing deserialization.
        /// </summary>
        public async static Task<Boolean> ReadInetDataChantiersAsync()
        {
            var uri = CreateUrl("chantiers/index2json", ID_ALL);
            String jsonresp;
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri);
                if (!response.IsSuccessStatusCode)
                    return false;
                jsonresp = await response.Content.ReadAsStringAsync();
            }
            JsonSerializerSettings jsets = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            List<Chantier> chantiersinet;
            try
            {
                chantiersinet = JsonConvert.DeserializeObject<List<Chantier>>(jsonresp, jsets);
            }
            catch (JsonException)
            {
                return false;
            }
            if (chantiersinet == null)
                return false;
            foreach (Chantier chantier in chantiersinet)
            {
                ALROLIN_Client.db.InsertOrReplace(new ChantierSQL
                {
                    Id = chantier.id,
                    Nom = chantier.nom,
                    Client = chantier.client,
                    Cloture = chantier.cloture,
                    Code = chantier.code,
                    Lieu = chantier.lieu,
                    Annee = chantier.annee,
                    Display = String.Format("{0} / {1}", chantier.code, chantier.nom)
                });
            }
            return true;
        }
        /// <summary>
        /// Posts one soudure as multipart form data to "soudures.json", authenticated with the
        /// current user's email and userpassword. The stored photo for its uuid is attached when
        /// one exists. Returns the response's IsSuccessful flag, and false on any exception during
        /// the request.
        /// </summary>
        public async static Task<Boolean> SendInetSoudureSQLV3Async(SoudureSQL soudure)
        {
            byte[] PhotoData = get_photo(soudure.uuid);
            String serverurl = ALROLIN_Client.serverurl + "soudures.json";
            RestSharp.RestClient client = new RestSharp.RestClient(serverurl);
            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(ALROLIN_Client.Get_CurrentUser().EMail, ALROLIN_Client.userpassword);
            RestSharp.RestRequest request = new RestSharp.RestRequest(serverurl, RestSharp.Method.Post);
            request.AlwaysMultipartFormData = true;
            // Aspect starts empty and each true flag overrides the earlier ones, so if several are
            // set the last checked wins: defectueuse ("2") over nonconforme ("0") over conforme
            // ("1"). If none is set, an empty string is sent.
            String Aspect = "";
            if (soudure.Aspect_conforme)
                Aspect = "1";
            if (soudure.Aspect_nonconforme)
                Aspect = "0";
            if (soudure.Aspect_defectueuse)
                Aspect = "2";

            request.AddParameter("soudure[aspect]", Aspect, true);
            request.AddParameter("soudure[charge]", soudure.Charge, true);
            // The date is sent as a four-digit year, a two-digit month and a two-digit day, joined
            // by hyphens; the time part is dropped.
            request.AddParameter("soudure[date]", String.Format("{0:D4}-{1:D2}-{2:D2}", soudure.Date_soudure.Year, soudure.Date_soudure.Month, soudure.Date_soudure.Day), true);
            request.AddParameter("soudure[journuit]", soudure.Etatjournuit ? "1" : "0", true);
            request.AddParameter("soudure[horaire_debut]", soudure.Horaire_debut, true);
            request.AddParameter("soudure[horaire_fin]", soudure.Horaire_fin, true);
            request.AddParameter("soudure[heurepriseposte]", soudure.Heurepriseposte, true);
            // The value "Aucun" is sent as an empty string, so the server receives no defect for
            // it.
            request.AddParameter("soudure[defaut]", soudure.Defaut == "Aucun" ? "" : soudure.Defaut, true);
            request.AddParameter("soudure[identification_soudure]", soudure.Identification_soudure, true);
            request.AddParameter("soudure[lacune]", soudure.Lacune, true);
            // Booleans go as "true"/"false", since ToString gives "True"/"False" and ToLower turns
            // them to lowercase.
            request.AddParameter("soudure[meteo_gel]", soudure.Meteo_gel.ToString().ToLower(), true);
            request.AddParameter("soudure[meteo_neige]", soudure.Meteo_neige.ToString().ToLower(), true);
            request.AddParameter("soudure[meteo_nuages]", soudure.Meteo_nuages.ToString().ToLower(), true);
            request.AddParameter("soudure[meteo_pluie]", soudure.Meteo_pluie.ToString().ToLower(), true);
            request.AddParameter("soudure[meteo_soleil]", soudure.Meteo_soleil.ToString().ToLower(), true);
            request.AddParameter("soudure[moule]", soudure.Moule, true);
            request.AddParameter("soudure[nuance]", soudure.Nuance, true);
            request.AddParameter("soudure[obs]", soudure.Obs, true);
            request.AddParameter("soudure[procede]", (soudure.Procede == null ? "" : soudure.Procede), true);
            request.AddParameter("soudure[profil]", soudure.Profil, true);
            request.AddParameter("soudure[temperature]", soudure.TemperatureAmbiante.ToString(), true);
            request.AddParameter("soudure[temperature_rail]", soudure.TemperatureRail.ToString(), true);
            request.AddParameter("soudure[trait]", soudure.Trait, true);
            request.AddParameter("soudure[type_soudure]", soudure.Type_soudure, true);
            request.AddParameter("soudure[user_id]", soudure.User_id, true);
            request.AddParameter("soudure[verin]", soudure.Verin.ToString().ToLower(), true);
            request.AddParameter("soudure[mode_soudage]", soudure.Mode_soudage, true);
            request.AddParameter("soudure[procede_soudage]", soudure.Procede_soudage, true);
            // Etat_fait maps to "fait" or "annulé"; there is no third state.
            request.AddParameter("soudure[etat]", soudure.Etat_fait ? "fait" : "annulé", true);
            // Nullable fields are sent as an empty string when null, and as their string form
            // otherwise.
            request.AddParameter("soudure[num_se]", (soudure.NumSE == null ? "" : soudure.NumSE.ToString()), true);
            request.AddParameter("soudure[presse]", soudure.Presse.ToString().ToLower(), true);
            request.AddParameter("soudure[trait_apres]", (soudure.TraitApres == null ? "" : soudure.TraitApres.ToString()), true);
            request.AddParameter("soudure[usure]", (soudure.Usure == null ? "" : soudure.Usure.ToString()), true);
            request.AddParameter("soudure[equerrage_about_1]", soudure.Equerrage_About_1.ToString(), true);
            request.AddParameter("soudure[equerrage_about_2]", soudure.Equerrage_About_2.ToString(), true);
            request.AddParameter("soudure[profil_about_1]", soudure.Profil_About_1.ToString(), true);
            request.AddParameter("soudure[profil_about_2]", soudure.Profil_About_2.ToString(), true);
            request.AddParameter("soudure[nuance_about_1]", soudure.Nuance_About_1.ToString(), true);
            request.AddParameter("soudure[nuance_about_2]", soudure.Nuance_About_2.ToString(), true);
            // Intervention, chantier and location fields sit outside the soudure[...] group, as
            // top-level form fields.
            request.AddParameter("intervention_id", soudure.Par_intervention_id, true);
            request.AddParameter("chantier_id", soudure.Par_chantier_id, true);
            request.AddParameter("ligne", soudure.Loc_ligne, true);
            request.AddParameter("numligne", soudure.Loc_numligne, true);
            request.AddParameter("voie", soudure.Loc_voie, true);
            request.AddParameter("file", soudure.Loc_file, true);
            request.AddParameter("pk", soudure.Loc_pk, true);
            if (PhotoData != null)
            {
                request.AddFile("soudure[photo]", PhotoData, "Photo.png");
            }
            request.AddHeader("Content-Type", "multipart/form-data");
            try
            {
                var Rep = await client.ExecuteAsync(request);
                if (Rep.IsSuccessful)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Older form-encoded variant of the soudure upload: it builds a URL-encoded body by hand
        /// and posts it to "soudures" with the login credentials. No photo is sent. Any exception,
        /// from building the body or from the request, gives false, as does a non-success status.
        /// </summary>
        public async static Task<Boolean> SendInetSoudureSQLAsync(SoudureSQL soudure)
        {
            try
            {
                // Here aspect is only "1" or "0", taken from Aspect_conforme alone, unlike the
                // three-way mapping in the V3 method. String fields are passed through UrlEncode
                // so '&' or '=' in user text cannot split the body.
                String result = "soudure[aspect]=" + (soudure.Aspect_conforme ? "1" : "0") +
                        "&soudure[charge]=" + WebUtility.UrlEncode(soudure.Charge) +
                        "&soudure[date]=" + String.Format("{0:D4}-{1:D2}-{2:D2}", soudure.Date_soudure.Year, soudure.Date_soudure.Month, soudure.Date_soudure.Day) +
                        "&soudure[journuit]=" + (soudure.Etatjournuit ? "1" : "0") +
                        "&soudure[horaire_debut]=" + WebUtility.UrlEncode(soudure.Horaire_debut) +
                        "&soudure[horaire_fin]=" + WebUtility.UrlEncode(soudure.Horaire_fin) +
                        "&soudure[heurepriseposte]=" + WebUtility.UrlEncode(soudure.Heurepriseposte) +
                        "&soudure[defaut]=" + WebUtility.UrlEncode(soudure.Defaut == "Aucun" ? "" : soudure.Defaut) +
                        "&soudure[identification_soudure]=" + WebUtility.UrlEncode(soudure.Identification_soudure) +
                        "&soudure[lacune]=" + WebUtility.UrlEncode(soudure.Lacune) +
                        "&soudure[meteo_gel]=" + soudure.Meteo_gel.ToString().ToLower() +
                        "&soudure[meteo_neige]=" + soudure.Meteo_neige.ToString().ToLower() +
                        "&soudure[meteo_nuages]=" + soudure.Meteo_nuages.ToString().ToLower() +
                        "&soudure[meteo_pluie]=" + soudure.Meteo_pluie.ToString().ToLower() +
                        "&soudure[meteo_soleil]=" + soudure.Meteo_soleil.ToString().ToLower() +
                        "&soudure[moule]=" + WebUtility.UrlEncode(soudure.Moule) +
                        "&soudure[nuance]=" + WebUtility.UrlEncode(soudure.Nuance) +
                        "&soudure[obs]=" + WebUtility.UrlEncode(soudure.Obs) +
                        "&soudure[procede]=" + WebUtility.UrlEncode(soudure.Procede == null ? "" : soudure.Procede) +
                        "&soudure[profil]=" + WebUtility.UrlEncode(soudure.Profil) +
                        "&soudure[temperature]=" + soudure.TemperatureAmbiante.ToString() +
                        "&soudure[temperature_rail]=" + soudure.TemperatureRail.ToString() +
                        "&soudure[trait]=" + WebUtility.UrlEncode(soudure.Trait) +
                        "&soudure[type_soudure]=" + WebUtility.UrlEncode(soudure.Type_soudure) +
                        "&soudure[user_id]=" + soudure.User_id.ToString() +
                        "&soudure[verin]=" + soudure.Verin.ToString().ToLower() +
                        "&soudure[mode_soudage]=" + WebUtility.UrlEncode(soudure.Mode_soudage) +
                        "&soudure[procede_soudage]=" + WebUtility.UrlEncode(soudure.Procede_soudage) +
                        "&soudure[etat]=" + (soudure.Etat_fait ? "fait" : "annulé") +
                        "&soudure[num_se]=" + WebUtility.UrlEncode(soudure.NumSE == null ? "" : soudure.NumSE.ToString()) +
                        "&soudure[presse]=" + soudure.Presse.ToString().ToLower() +
                        "&soudure[trait_apres]=" + WebUtility.UrlEncode(soudure.TraitApres == null ? "" : soudure.TraitApres.ToString()) +
                        "&soudure[usure]=" + WebUtility.UrlEncode(soudure.Usure == null ? "" : soudure.Usure.ToString()) +
                        "&soudure[equerrage_about_1]=" + WebUtility.UrlEncode(soudure.Equerrage_About_1.ToString()) +
                        "&soudure[equerrage_about_2]=" + WebUtility.UrlEncode(soudure.Equerrage_About_2.ToString()) +
                        "&soudure[profil_about_1]=" + WebUtility.UrlEncode(soudure.Profil_About_1.ToString()) +
                        "&soudure[profil_about_2]=" + WebUtility.UrlEncode(soudure.Profil_About_2.ToString()) +
                        "&soudure[nuance_about_1]=" + WebUtility.UrlEncode(soudure.Nuance_About_1.ToString()) +
                        "&soudure[nuance_about_2]=" + WebUtility.UrlEncode(soudure.Nuance_About_2.ToString()) +
                        "&intervention_id=" + soudure.Par_intervention_id.ToString() +
                        "&chantier_id=" + soudure.Par_chantier_id.ToString() +
                        "&ligne=" + WebUtility.UrlEncode(soudure.Loc_ligne) +
                        "&numligne=" + WebUtility.UrlEncode(soudure.Loc_numligne) +
                        "&voie=" + WebUtility.UrlEncode(soudure.Loc_voie) +
                        "&file=" + WebUtility.UrlEncode(soudure.Loc_file) +
                        "&pk=" + WebUtility.UrlEncode(soudure.Loc_pk);
                try
                {
                    HttpClientHandler httpClientHandler = new HttpClientHandler()
                    {
                        Credentials = new NetworkCredential(ALROLIN_Client.loginuser, ALROLIN_Client.loginpass),
                    };
                    using (var httpClient = new HttpClient(httpClientHandler))
                    {
                        // asynchronous client POST request
                        String serverurl = ALROLIN_Client.serverurl + "soudures";
                        // The body is already encoded, so it is sent as-is with the
                        // form-urlencoded content type.
                        HttpContent sContent = new StringContent(result, Encoding.UTF8, "application/x-www-form-urlencoded");
                        var postTask = await httpClient.PostAsync(serverurl, sContent);
                        if (!postTask.IsSuccessStatusCode)
                            return false;
                        var response = await postTask.Content.ReadAsStringAsync();
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Posts one meulage as multipart form data to "meulages.json", attaching its stored photo
        /// when present. Returns IsSuccessful, or false on an exception during the request.
        /// </summary>
        public async static Task<Boolean> SendInetMeulageSQLV3Async(MeulageSQL meulage)
        {
            String serverurl = ALROLIN_Client.serverurl + "meulages.json";
            RestSharp.RestClient client = new RestSharp.RestClient(serverurl);
            RestSharp.RestRequest request = new RestSharp.RestRequest(serverurl, RestSharp.Method.Post);
            request.AlwaysMultipartFormData = true;
            byte[] PhotoData = get_photo(meulage.uuid);
            request.AddParameter("meulage[date]", meulage.Date, true);
            request.AddParameter("meulage[defaut]", meulage.Defaut, true);
            request.AddParameter("meulage[geometrie]", meulage.Geometrie_conforme ? "1" : "0", true);
            request.AddParameter("meulage[journuit]", meulage.Etatjournuit ? "1" : "0", true);
            request.AddParameter("meulage[horaire_debut]", meulage.Horaire_debut, true);
            request.AddParameter("meulage[horaire_fin]", meulage.Horaire_fin, true);
            request.AddParameter("meulage[heurepriseposte]", meulage.Heurepriseposte, true);
            request.AddParameter("meulage[identification_soudure]", meulage.Identification_soudure, true);
            request.AddParameter("meulage[obs]", meulage.Obs, true);
            request.AddParameter("meulage[profil_creux]", meulage.Profil_creux, true);
            request.AddParameter("meulage[profil_e1]", meulage.Profil_e1, true);
            request.AddParameter("meulage[profil_e2]", meulage.Profil_e2, true);
            request.AddParameter("meulage[profil_longueur_meulage]", meulage.Profil_longueur_meulage, true);
            // Profil_pointu must parse as an invariant-culture number, for example "0.5" and not
            // "0,5". The field is sent only when the value is zero or more, so a negative value
            // leaves it out of the request. This parse runs before the try block below.
            if (double.Parse(meulage.Profil_pointu, CultureInfo.InvariantCulture) >= 0)
                request.AddParameter("meulage[profil_pointu]", meulage.Profil_pointu, true);
            request.AddParameter("meulage[trace_entrante]", meulage.Trace_entrante, true);
            request.AddParameter("meulage[trace_longueur_meulage]", meulage.Trace_longueur_meulage, true);
            request.AddParameter("meulage[trace_sortante]", meulage.Trace_sortante, true);
            request.AddParameter("meulage[mode_soudage]", meulage.Mode_soudage, true);
            request.AddParameter("meulage[procede_soudage]", meulage.Procede_soudage, true);
            // Same "fait"/"annulé" mapping and lowercase boolean form as in the soudure upload.
            request.AddParameter("meulage[etat]", meulage.Etat_fait ? "fait" : "annulé", true);
            request.AddParameter("meulage[presse]", meulage.Presse.ToString().ToLower(), true);
            request.AddParameter("meulage[user_id]", meulage.User_id, true);
            request.AddParameter("meulage[meteo_gel]", meulage.Meteo_gel.ToString().ToLower(), true);
            request.AddParameter("meulage[meteo_neige]", meulage.Meteo_neige.ToString().ToLower(), true);
            request.AddParameter("meulage[meteo_nuages]", meulage.Meteo_nuages.ToString().ToLower(), true);
            request.AddParameter("meulage[meteo_pluie]", meulage.Meteo_pluie.ToString().ToLower(), true);
            request.AddParameter("meulage[meteo_soleil]", meulage.Meteo_soleil.ToString().ToLower(), true);
            request.AddParameter("meulage[temperature]", meulage.TemperatureAmbiante.ToString(), true);
            request.AddParameter("intervention_id", meulage.Par_intervention_id, true);
            request.AddParameter("chantier_id", meulage.Par_chantier_id, true);
            request.AddParameter("ligne", meulage.Loc_ligne, true);
            request.AddParameter("numligne", meulage.Loc_numligne, true);
            request.AddParameter("voie", meulage.Loc_voie, true);
            request.AddParameter("file", meulage.Loc_file, true);
            request.AddParameter("pk", meulage.Loc_pk, true);
            if (PhotoData != null)
            {
                request.AddFile("meulage[photo]", PhotoData, "Photo.png");
            }
            request.AddHeader("Content-Type", "multipart/form-data");
            try
            {
                var Rep = await client.ExecuteAsync(request);
                if (Rep.IsSuccessful)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Form-encoded variant of the meulage upload, posted to "meulages" with the login
        /// credentials and no photo. Geometrie is sent as its own string form rather than the
        /// "1"/"0" mapping that the V3 method uses.
        /// </summary>
        public async static Task<Boolean> SendInetMeulageSQL(MeulageSQL meulage)
        {
            try
            {
                String result = "meulage[date]=" + WebUtility.UrlEncode(meulage.Date) +
                        "&meulage[defaut]=" + WebUtility.UrlEncode(meulage.Defaut) +
                        "&meulage[geometrie]=" + meulage.Geometrie.ToString() +
                        "&meulage[journuit]=" + (meulage.Etatjournuit ? "1" : "0") +
                        "&meulage[horaire_debut]=" + WebUtility.UrlEncode(meulage.Horaire_debut) +
                        "&meulage[horaire_fin]=" + WebUtility.UrlEncode(meulage.Horaire_fin) +
                        "&meulage[heurepriseposte]=" + WebUtility.UrlEncode(meulage.Heurepriseposte) +
                        "&meulage[identification_soudure]=" + WebUtility.UrlEncode(meulage.Identification_soudure) +
                        "&meulage[obs]=" + WebUtility.UrlEncode(meulage.Obs) +
                        "&meulage[profil_creux]=" + WebUtility.UrlEncode(meulage.Profil_creux) +
                        "&meulage[profil_e1]=" + WebUtility.UrlEncode(meulage.Profil_e1) +
                        "&meulage[profil_e2]=" + WebUtility.UrlEncode(meulage.Profil_e2) +
                        "&meulage[profil_longueur_meulage]=" + WebUtility.UrlEncode(meulage.Profil_longueur_meulage) +
                        (double.Parse(meulage.Profil_pointu, CultureInfo.InvariantCulture) >= 0 ? "&meulage[profil_pointu]=" + WebUtility.UrlEncode(meulage.Profil_pointu) : "") +
                        "&meulage[trace_entrante]=" + WebUtility.UrlEncode(meulage.Trace_entrante) +
                        "&meulage[trace_longueur_meulage]=" + WebUtility.UrlEncode(meulage.Trace_longueur_meulage) +
                        "&meulage[trace_sortante]=" + WebUtility.UrlEncode(meulage.Trace_sortante) +
                        "&meulage[mode_soudage]=" + WebUtility.UrlEncode(meulage.Mode_soudage) +
                        "&meulage[procede_soudage]=" + WebUtility.UrlEncode(meulage.Procede_soudage) +
                        "&meulage[etat]=" + (meulage.Etat_fait ? "fait" : "annulé") +
                        "&meulage[presse]=" + meulage.Presse.ToString().ToLower() +
                        "&meulage[user_id]=" + meulage.User_id.ToString() +
                        "&meulage[meteo_gel]=" + meulage.Meteo_gel.ToString().ToLower() +
                        "&meulage[meteo_neige]=" + meulage.Meteo_neige.ToString().ToLower() +
                        "&meulage[meteo_nuages]=" + meulage.Meteo_nuages.ToString().ToLower() +
                        "&meulage[meteo_pluie]=" + meulage.Meteo_pluie.ToString().ToLower() +
                        "&meulage[meteo_soleil]=" + meulage.Meteo_soleil.ToString().ToLower() +
                        "&meulage[temperature]=" + meulage.TemperatureAmbiante.ToString() +
                        "&intervention_id=" + meulage.Par_intervention_id.ToString() +
                        "&chantier_id=" + meulage.Par_chantier_id.ToString() +
                        "&ligne=" + WebUtility.UrlEncode(meulage.Loc_ligne) +
                        "&numligne=" + WebUtility.UrlEncode(meulage.Loc_numligne) +
                        "&voie=" + WebUtility.UrlEncode(meulage.Loc_voie) +
                        "&file=" + WebUtility.UrlEncode(meulage.Loc_file) +
                        "&pk=" + WebUtility.UrlEncode(meulage.Loc_pk);
                try
                {
                    HttpClientHandler httpClientHandler = new HttpClientHandler()
                    {
                        Credentials = new NetworkCredential(ALROLIN_Client.loginuser, ALROLIN_Client.loginpass),
                    };
                    using (var httpClient = new HttpClient(httpClientHandler))
                    {
                        // asynchronous client POST request
                        String serverurl = ALROLIN_Client.serverurl + "meulages";
                        HttpContent sContent = new StringContent(result, Encoding.UTF8, "application/x-www-form-urlencoded");
                        // Only the status code decides the result; the response body is read but
                        // does not affect the return value.
                        var postTask = await httpClient.PostAsync(serverurl, sContent);
                        if (!postTask.IsSuccessStatusCode)
                            return false;
                        var response = await postTask.Content.ReadAsStringAsync();
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        public static void addHtoHoraire(Object sender)
        {

        }
    }
}
