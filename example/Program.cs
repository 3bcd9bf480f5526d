// The console host that plays the Xamarin.Android head's part (002_ALROLINAndroid can't be built
// here): it starts the app, prints each page, alert and loading line, then takes one user action a
// line from standard input:
//   Path.To.Property=value   sets a bound property of the current page's view model
//   Command [parameter]      runs a bound command (a list item is given by its index)
//   ?Path                    prints a value
//   > answer                 answers the next alert
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;

namespace ALROLIN.Example
{
    public static class Program
    {
        static readonly WatchedWriter Output = new WatchedWriter(Console.Out);

        public static void Main()
        {
            Console.SetOut(TextWriter.Synchronized(Output));
            new App(null);
            Settle();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                try
                {
                    Act(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[erreur] {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}");
                }
                Settle();
            }
        }

        static object ViewModel => ((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext;

        static void Act(string line)
        {
            if (line.StartsWith(">"))
            {
                Page.AlertAnswers.Enqueue(line.Substring(1).Trim());
            }
            else if (line.StartsWith("?"))
            {
                Console.WriteLine(Show(Resolve(ViewModel, line.Substring(1).Trim(), out var property)));
            }
            else if (line.Contains("="))
            {
                var path = line.Substring(0, line.IndexOf('=')).Trim();
                var text = line.Substring(line.IndexOf('=') + 1).Trim();
                var target = Resolve(ViewModel, path, out var property, last: false);
                property.SetValue(target, Parse(text, property.PropertyType));
            }
            else
            {
                var parts = line.Split(new[] { ' ' }, 2);
                var command = (ICommand)Resolve(ViewModel, parts[0], out var property);
                var type = command.GetType().IsGenericType ? command.GetType().GetGenericArguments()[0] : typeof(string);
                command.Execute(parts.Length < 2 ? null : Parse(parts[1].Trim(), type));
            }
        }

        /// <summary>The object at that path (or, with last false, the one that holds its last property).</summary>
        static object Resolve(object source, string path, out PropertyInfo property, bool last = true)
        {
            var names = path.Split('.');
            property = null;
            for (int i = 0; i < names.Length; i++)
            {
                property = source.GetType().GetProperty(names[i])
                    ?? throw new InvalidOperationException($"{names[i]} : propriété inconnue");
                if (i == names.Length - 1 && !last) return source;
                source = property.GetValue(source);
            }
            return source;
        }

        /// <summary>The value that a person enters or picks: an item of one of the page's lists is given by its text or its index.</summary>
        static object Parse(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            var items = ViewModel.GetType().GetProperties()
                .Where(p => typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string))
                .SelectMany(p => ((IEnumerable)p.GetValue(ViewModel) ?? new object[0]).Cast<object>().Where(type.IsInstanceOfType).ToList())
                .ToList();
            return items.FirstOrDefault(i => i.ToString() == text)
                ?? (int.TryParse(text, out var index) && index < items.Count ? items[index] : throw new InvalidOperationException($"{text} : introuvable"));
        }

        static string Show(object value)
        {
            switch (value)
            {
                case null: return "(vide)";
                case string s: return s;
                case byte[] bytes: return $"({bytes.Length} octets)";
                case IEnumerable items:
                    var lines = items.Cast<object>().Select((item, i) => $"[{i}] {Show(item)}").ToList();
                    return lines.Count == 0 ? "(vide)" : string.Join(Environment.NewLine, lines);
            }
            var type = value.GetType();
            if (type.IsPrimitive || type == typeof(DateTime) || type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return string.Join(" | ", type.GetProperties()
                .Where(p => p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive)
                .Select(p => $"{p.Name}={p.GetValue(value)}"));
        }

        /// <summary>Waits until the app has printed nothing for half a second, as a person waits for the screen to settle.</summary>
        static void Settle()
        {
            var limit = DateTime.UtcNow.AddSeconds(20);
            do Thread.Sleep(100);
            while (DateTime.UtcNow - Output.LastWrite < TimeSpan.FromMilliseconds(500) && DateTime.UtcNow < limit);
        }

        class WatchedWriter : TextWriter
        {
            readonly TextWriter inner;
            public WatchedWriter(TextWriter inner) { this.inner = inner; }
            public DateTime LastWrite { get; private set; } = DateTime.UtcNow;
            public override Encoding Encoding => inner.Encoding;
            public override void Write(char value) { inner.Write(value); LastWrite = DateTime.UtcNow; }
            public override void Write(string value) { inner.Write(value); LastWrite = DateTime.UtcNow; }
            public override void Flush() => inner.Flush();
        }
    }
}
