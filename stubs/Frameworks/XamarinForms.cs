// Stand-in for Xamarin.Forms (not served here): a headless version that renders nothing.
// It holds the members that ALROLIN calls; InitializeComponent stands in for the method that
// Xamarin.Forms generates from each XAML file, DisplayAlert prints the alert and takes the
// person's answer from a queue.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Xamarin.Forms
{
    public class BindableObject
    {
        public object BindingContext { get; set; }
    }

    public class Element : BindableObject
    {
        public Dictionary<string, object> Resources { get; } = new Dictionary<string, object>();

        /// <summary>Loads the XAML whose x:Class is this object's type.</summary>
        protected void InitializeComponent() => XamlLoader.Load(this);
    }

    public class VisualElement : Element
    {
        /// <summary>
        /// Height changes only when InvalidateMeasure copies a non-negative HeightRequest into it;
        /// in Xamarin.Forms, layout sets it.
        /// </summary>
        public double Height { get; protected set; } = -1;
        public double HeightRequest { get; set; } = -1;

        protected virtual void InvalidateMeasure()
        {
            if (HeightRequest >= 0) Height = HeightRequest;
        }
    }

    public class View : VisualElement { }

    public class ContentView : View { }

    /// <summary>
    /// This stub's args carry no old or new text, unlike Xamarin.Forms' OldTextValue and
    /// NewTextValue.
    /// </summary>
    public class TextChangedEventArgs : EventArgs { }

    public class Editor : View
    {
        string text;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Text
        {
            get => text;
            set
            {
                if (text == value) return;
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }
    }

    public class Page : VisualElement
    {
        /// <summary>The person's answers to the coming alerts, in order (filled by the host or a test).</summary>
        public static ConcurrentQueue<string> AlertAnswers { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Prints and completes at once, whereas Xamarin.Forms shows a dialog and completes when it
        /// is dismissed.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            Console.WriteLine($"[alert] {title}: {message}");
            return Task.CompletedTask;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            Console.WriteLine($"[alert] {title}: {message} ({accept}/{cancel})");
            // With no queued answer, the cancel button counts as chosen.
            var answer = AlertAnswers.TryDequeue(out var a) ? a : cancel;
            Console.WriteLine($"  -> {answer}");
            return Task.FromResult(answer == accept);
        }

        protected virtual bool OnBackButtonPressed() => false;
    }

    public class ContentPage : Page { }

    public class NavigationPage : Page
    {
        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage(Page root)
        {
            Stack.Add(root);
        }

        public Page CurrentPage => Stack[Stack.Count - 1];
    }

    public class Application : Element
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }

        public Page MainPage { get; set; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class ImageSource
    {
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };
    }

    public class StreamImageSource : ImageSource
    {
        public Func<Stream> Stream { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementor)
        {
            Implementor = implementor;
        }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly ConcurrentDictionary<Type, object> instances = new ConcurrentDictionary<Type, object>();

        /// <summary>The implementation of T that an assembly registers with [assembly: Dependency].</summary>
        public static T Get<T>() where T : class
        {
            return (T)instances.GetOrAdd(typeof(T), t =>
            {
                var implementor = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                    .Select(d => d.Implementor)
                    .FirstOrDefault(i => t.IsAssignableFrom(i));
                return implementor == null ? null : Activator.CreateInstance(implementor);
            });
        }
    }

    static class XamlLoader
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly Regex StaticResource = new Regex(@"\{StaticResource\s+(?:Key=)?([^\s,}]+)\s*\}");
        static readonly ConcurrentDictionary<Type, XDocument> documents = new ConcurrentDictionary<Type, XDocument>();

        /// <summary>
        /// Only fills Resources and checks StaticResource keys; no view tree or bindings are built,
        /// unlike Xamarin.Forms.
        /// </summary>
        public static void Load(Element owner)
        {
            var type = owner.GetType();
            var document = documents.GetOrAdd(type, Find);
            foreach (var element in document.Root.DescendantsAndSelf())
            {
                if (element != document.Root && !element.Name.LocalName.Contains(".")
                    && element.Name.NamespaceName.StartsWith("clr-namespace:"))
                {
                    var created = Activator.CreateInstance(ClrType(element, type.Assembly));
                    var key = element.Attribute(XName.Get("Key", XamlNamespace));
                    if (key != null) owner.Resources[key.Value] = created;
                }
                else if (element.Attribute(XName.Get("Key", XamlNamespace)) is XAttribute key)
                {
                    // A keyed resource outside a clr-namespace is kept as its trimmed text, where
                    // Xamarin.Forms would convert it to the declared type.
                    owner.Resources[key.Value] = element.Value.Trim();
                }
            }
            foreach (var attribute in document.Root.DescendantsAndSelf().SelectMany(e => e.Attributes()))
            {
                foreach (Match match in StaticResource.Matches(attribute.Value))
                {
                    var key = match.Groups[1].Value;
                    if (!owner.Resources.ContainsKey(key) && Application.Current?.Resources.ContainsKey(key) != true)
                        throw new InvalidOperationException($"StaticResource not found for key {key} in {type.FullName}");
                }
            }
        }

        static XDocument Find(Type type)
        {
            foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                using (var stream = type.Assembly.GetManifestResourceStream(name))
                {
                    var document = XDocument.Load(stream);
                    if (document.Root.Attribute(XName.Get("Class", XamlNamespace))?.Value == type.FullName)
                        return document;
                }
            }
            throw new InvalidOperationException($"No XAML has x:Class=\"{type.FullName}\"");
        }

        static Type ClrType(XElement element, Assembly assembly)
        {
            var parts = element.Name.NamespaceName.Substring("clr-namespace:".Length).Split(';');
            var assemblyPart = parts.FirstOrDefault(p => p.StartsWith("assembly="));
            if (assemblyPart != null) assembly = Assembly.Load(assemblyPart.Substring("assembly=".Length));
            var typeName = parts[0] + "." + element.Name.LocalName;
            return assembly.GetType(typeName)
                ?? throw new InvalidOperationException($"Type {typeName} not found");
        }
    }
}

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The option is ignored, whereas Xamarin.Forms keeps it in XamlCompilationOptions.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }
}
