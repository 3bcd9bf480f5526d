/*
 * Server copies the test data into a fresh temporary folder and runs the real server program on a
 * loopback port chosen by the system. TestApp starts the client app as a new process would: it
 * points HOME and the XDG folders at one home, writes the config file holding the server URL,
 * resets the app's statics and the queued alert answers, and captures console output. Tests then
 * read the shown page and its view model, and they poll with WaitFor for work that finishes on
 * other threads. Parallel test runs are switched off because Start changes process-wide
 * environment variables and statics.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ALROLIN.Models;
using ALROLIN.ViewModels;
using ALROLIN.Views;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;
using ZXing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALROLIN.Tests
{
    /// <summary>The server stand-in, in process on a free port, serving a copy of its data.</summary>
    public sealed class Server : IDisposable
    {
        readonly WebApplication app;
        public string Url { get; }
        /// <summary>
        /// Each server gets its own data and received folders, so tests can edit or inspect them
        /// without affecting other servers.
        /// </summary>
        public string Data { get; } = TestApp.NewFolder();
        public string Received { get; } = TestApp.NewFolder();

        public Server()
        {
            // Every file under the build's data folder is copied with its relative path kept, so a
            // test can overwrite a copy such as users.json and leave the originals alone.
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data"), "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(Data, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "data"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Port 0 lets the system choose a free port, and that port is known only after the
            // server has started.
            app = AlrolinServer.Program.Create(new[] { "--urls", "http://127.0.0.1:0", "--data", Data, "--received", Received });
            app.StartAsync().Wait();
            Url = app.Urls.First() + "/";
        }

        public void Dispose() => app.StopAsync().Wait();
    }

    /// <summary>Starts the app as the example host does, in a fresh home whose config points at the server.</summary>
    public static class TestApp
    {
        public static string Home { get; private set; }
        public static StringWriter Output { get; private set; }
        /// <summary>
        /// This is the same folder that XDG_CONFIG_HOME set in Start leads to, where the app keeps
        /// its config, database, images and timestamps.
        /// </summary>
        public static string DataDir => Path.Combine(Home, ".config", "ALROLIN_Client");

        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call makes a new, unused
            // folder.
            var folder = Path.Combine(Path.GetTempPath(), "alrolin-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static App Start(string serverUrl, string home = null)
        {
            // With no home a fresh folder is used. Passing an earlier Home keeps that run's files,
            // including its timestamps.
            Home = home ?? NewFolder();
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
            Directory.CreateDirectory(DataDir);
            // The config holds a single line, the server property prefix followed by the URL.
            File.WriteAllText(Path.Combine(DataDir, ALROLIN_Client.FILE_CONFIG), ALROLIN_Client.PROP_SERVER + serverUrl + "\n");
            // a new process: the app's statics start over
            ALROLIN_Client.tstampusers = ALROLIN_Client.tstampchantiers = ALROLIN_Client.tstampimages = 0;
            ALROLIN_Client.user_id = -1;
            App.status = false;
            // Queued answers from an earlier test would otherwise answer this run's alerts.
            Page.AlertAnswers.Clear();
            Environment.SetEnvironmentVariable("ALROLIN_SCAN", null);
            Environment.SetEnvironmentVariable("ALROLIN_PHOTO", null);
            Output = new StringWriter();
            // The app can write from several threads, so the writer is synchronized.
            Console.SetOut(TextWriter.Synchronized(Output));
            return new App(null);
        }

        /// <summary>Starts the app and logs in as the server's first user: the main page.</summary>
        public static MainPageViewModel LogIn(Server server)
        {
            Start(server.Url);
            var login = ViewModel<LoginPageViewModel>();
            login.Email = "jean.dupont@alrolin.example";
            login.Password = "soudure2026";
            login.Login.Execute();
            WaitFor(() => CurrentPage is MainPage, "the main page");
            return ViewModel<MainPageViewModel>();
        }

        /// <summary>
        /// This cast requires the app's main page to be a NavigationPage; the page shown is the top
        /// of its stack.
        /// </summary>
        public static Page CurrentPage => ((NavigationPage)Application.Current.MainPage).CurrentPage;

        public static T ViewModel<T>() => (T)CurrentPage.BindingContext;

        /// <summary>Runs what opens a form, then waits until its view model has loaded it.</summary>
        public static T Open<T>(Action open) where T : ViewModelBase
        {
            open();
            // A non-null Title is taken as the sign that the form's view model has finished
            // loading.
            WaitFor(() => CurrentPage.BindingContext is T form && form.Title != null, typeof(T).Name);
            return (T)CurrentPage.BindingContext;
        }

        /// <summary>A camera frame (binary PGM) showing that code.</summary>
        public static string Frame(BarcodeFormat format, string text)
        {
            var matrix = new MultiFormatWriter().encode(text, format, 160, 160);
            // The code is framed by a 20-pixel white margin, so a 160-pixel matrix gives a 200 by
            // 200 image.
            int pad = 20, width = matrix.Width + 2 * pad, height = matrix.Height + 2 * pad;
            var path = Path.Combine(NewFolder(), "frame.pgm");
            using var file = File.Create(path);
            // The binary PGM header is P5, then width and height, then 255 as the maximum grey
            // value.
            file.Write(Encoding.ASCII.GetBytes($"P5\n{width} {height}\n255\n"));
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    file.WriteByte(x >= pad && y >= pad && x < pad + matrix.Width && y < pad + matrix.Height && matrix[x - pad, y - pad] ? (byte)0 : (byte)255);
            return path;
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            // The condition is polled every 50 ms for up to 15 seconds. It is checked once more
            // after the loop, so success at the deadline still passes.
            var limit = DateTime.UtcNow.AddSeconds(15);
            while (!condition() && DateTime.UtcNow < limit) Thread.Sleep(50);
            Assert.True(condition(), "timed out waiting for " + what);
        }
    }
}
