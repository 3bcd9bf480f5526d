/*
 * Each page's XAML is loaded from the assembly's embedded resources and walked element by element.
 * Every Binding found in an attribute value is resolved through public instance properties of the
 * type in context, and every path that fails is collected, so one run reports all failures
 * together. The context is the page's view model. It becomes the item type of the last generic
 * ItemsSource inside a DataTemplate. Bindings through an x:Reference source are resolved against
 * the view model again. The XAML of ContentView user controls is checked with the surrounding
 * context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ALROLIN.Views;
using Xunit;

namespace ALROLIN.Tests
{
    /// <summary>A view bound to a name that its view model lacks shows nothing on the tablet.</summary>
    public class ViewBindingTests
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        /// <summary>
        /// For "{Binding Source={x:Reference page}, Path=BindingContext.Save}" the source group is
        /// "page" and the path group is "BindingContext.Save". "{Binding}" gives an empty path.
        /// </summary>
        static readonly Regex Binding = new Regex(@"\{Binding\s*(?:Source=\{x:Reference\s+(?<source>[^}]+)\}\s*,\s*)?(?:Path=)?(?<path>[^,}\s]*)");

        [Fact]
        public void Every_binding_of_each_page_names_a_member_of_its_view_model()
        {
            var errors = new List<string>();
            foreach (var page in new[] { typeof(LoginPage), typeof(MainPage), typeof(SoudurePage), typeof(MeulagePage) })
            {
                // The view model is found by naming convention: ALROLIN.Views.LoginPage maps to
                // ALROLIN.ViewModels.LoginPageViewModel.
                var viewModel = page.Assembly.GetType(page.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel");
                Check(Xaml(page).Root, viewModel, viewModel, null, page.Name, errors);
            }
            Assert.Empty(errors);
        }

        static XDocument Xaml(Type type)
        {
            foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                var document = XDocument.Load(type.Assembly.GetManifestResourceStream(name));
                // The resource is matched by its x:Class attribute, not by its resource name.
                if (document.Root.Attribute(X + "Class")?.Value == type.FullName) return document;
            }
            throw new InvalidOperationException("no XAML for " + type.FullName);
        }

        static void Check(XElement element, Type context, Type viewModel, Type itemType, string where, List<string> errors)
        {
            foreach (var attribute in element.Attributes())
            {
                foreach (Match binding in Binding.Matches(attribute.Value))
                {
                    var path = binding.Groups["path"].Value;
                    var source = binding.Groups["source"].Success ? viewModel : context;
                    // A referenced source is treated as a page, so the BindingContext. prefix is
                    // dropped and the rest is resolved on the view model.
                    if (binding.Groups["source"].Success) path = path.Substring("BindingContext.".Length);
                    var type = Resolve(source, path);
                    if (type == null) errors.Add($"{where}: {{Binding {path}}} on {source.Name}");
                    else if (attribute.Name.LocalName == "ItemsSource" && type.IsGenericType) itemType = type.GetGenericArguments()[0];
                }
            }
            if (element.Name.NamespaceName.StartsWith("clr-namespace:ALROLIN.UserControls"))
            {
                // The control type is named by the element's local name. Only ContentView controls
                // have their own XAML checked, and item context starts over inside them.
                var control = typeof(MainPage).Assembly.GetType("ALROLIN.UserControls." + element.Name.LocalName);
                if (control.BaseType == typeof(Xamarin.Forms.ContentView))
                    Check(Xaml(control).Root, context, viewModel, null, control.Name, errors);
            }
            var childContext = element.Name.LocalName == "DataTemplate" ? itemType : context;
            foreach (var child in element.Elements())
                Check(child, childContext, viewModel, itemType, where, errors);
        }

        static Type Resolve(Type type, string path)
        {
            // An empty or "." path means the context itself.
            if (path == "." || path == "") return type;
            foreach (var name in path.Split('.'))
            {
                // Each dot-separated name is looked up on the previous property's type. Once a
                // name is missing the result stays null, so "Selected.Name" fails whenever
                // Selected does not exist.
                type = type?.GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.PropertyType;
            }
            return type;
        }
    }
}
