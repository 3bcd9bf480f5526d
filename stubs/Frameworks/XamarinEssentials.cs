// Stand-in for Xamarin.Essentials (not served here): the main thread, the app's version, and the
// camera and gallery, which hand on the image file named by the environment variable ALROLIN_PHOTO
// (no variable: the person cancelled).
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>
        /// Runs at once on the caller's thread; Xamarin.Essentials posts to the main thread unless
        /// already there.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => action();

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version.ToString();
    }

    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync() => Task.FromResult(Chosen());

        public static Task<FileResult> PickPhotoAsync() => Task.FromResult(Chosen());

        static FileResult Chosen()
        {
            var path = Environment.GetEnvironmentVariable("ALROLIN_PHOTO");
            return string.IsNullOrEmpty(path) ? null : new FileResult(path);
        }
    }

    public class FileResult
    {
        readonly string path;

        public FileResult(string fullPath)
        {
            path = fullPath;
        }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(path));
    }
}
