// Stand-in for Prism (Prism.Core, Prism.Forms, Prism.DryIoc; not served here): BindableBase,
// DelegateCommand, navigation parameters and a navigation service that really navigates the
// Xamarin.Forms stand-in's pages, giving each page its view model by Prism's naming rule.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterForNavigation<TView>() where TView : Page;
    }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action execute;
        public DelegateCommand(Action executeMethod) { execute = executeMethod; }
        /// <summary>
        /// Handlers given to CanExecuteChanged are dropped and never raised, unlike Prism, which
        /// keeps and raises them.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute() => execute();
        void ICommand.Execute(object parameter) => Execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> execute;
        public DelegateCommand(Action<T> executeMethod) { execute = executeMethod; }
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(T parameter) => execute(parameter);
        void ICommand.Execute(object parameter) => Execute((T)parameter);
    }
}

namespace Prism.Navigation
{
    public interface INavigationParameters
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
    }

    public class NavigationParameters : Dictionary<string, object>, INavigationParameters
    {
        /// <summary>The value under that key, or default when there is none.</summary>
        public T GetValue<T>(string key) => TryGetValue(key, out var value) ? (T)value : default;
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name);
        Task NavigateAsync(string name, INavigationParameters parameters);
        Task GoBackAsync();
    }

    /// <summary>
    /// "NavigationPage/X" makes a NavigationPage rooted at X the application's MainPage; "X" pushes X;
    /// GoBackAsync pops the current page.
    /// </summary>
    class PageNavigationService : INavigationService, IContainerRegistry
    {
        readonly Dictionary<string, Type> pages = new Dictionary<string, Type>();

        public void RegisterForNavigation<TView>() where TView : Page
        {
            pages[typeof(TView).Name] = typeof(TView);
        }

        public Task NavigateAsync(string name) => NavigateAsync(name, null);

        public Task NavigateAsync(string name, INavigationParameters parameters)
        {
            parameters = parameters ?? new NavigationParameters();
            var segments = name.Trim('/').Split('/');
            var navigation = Application.Current.MainPage as NavigationPage;
            var page = Create(segments.Last(), parameters);
            // Only a two-segment path under NavigationPage replaces MainPage, and any path builds
            // just its last segment, whereas Prism creates a page for each segment.
            if (segments.Length == 2 && pages[segments[0]] == typeof(NavigationPage))
            {
                Leave(navigation?.CurrentPage, parameters);
                Application.Current.MainPage = new NavigationPage(page);
                foreach (var old in navigation?.Stack ?? new List<Page>())
                    (old.BindingContext as IDestructible)?.Destroy();
            }
            else
            {
                Leave(navigation.CurrentPage, parameters);
                navigation.Stack.Add(page);
            }
            Arrive(page, parameters);
            return Task.CompletedTask;
        }

        public Task GoBackAsync()
        {
            var navigation = (NavigationPage)Application.Current.MainPage;
            if (navigation.Stack.Count < 2) return Task.CompletedTask;
            var popped = navigation.CurrentPage;
            var parameters = new NavigationParameters();
            Leave(popped, parameters);
            navigation.Stack.Remove(popped);
            Arrive(navigation.CurrentPage, parameters);
            (popped.BindingContext as IDestructible)?.Destroy();
            return Task.CompletedTask;
        }

        Page Create(string name, INavigationParameters parameters)
        {
            if (!pages.TryGetValue(name, out var type))
                throw new InvalidOperationException($"{name} is not registered for navigation");
            var page = (Page)Activator.CreateInstance(type);
            var viewModel = type.Assembly.GetType(type.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel");
            // The view model is built with only this navigation service as argument, whereas Prism
            // resolves every constructor argument from its container.
            if (viewModel != null)
                page.BindingContext = Activator.CreateInstance(viewModel, (INavigationService)this);
            (page.BindingContext as IInitialize)?.Initialize(parameters);
            return page;
        }

        static void Leave(Page page, INavigationParameters parameters)
        {
            (page?.BindingContext as INavigationAware)?.OnNavigatedFrom(parameters);
        }

        static void Arrive(Page page, INavigationParameters parameters)
        {
            // Prints a line for each arrival for the console host, which Prism does not do.
            Console.WriteLine($"[page] {page.GetType().Name}");
            (page.BindingContext as INavigationAware)?.OnNavigatedTo(parameters);
        }
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        protected INavigationService NavigationService { get; }

        /// <summary>Registers the types, then runs OnInitialized.</summary>
        protected PrismApplication(IPlatformInitializer initializer)
        {
            var navigation = new PageNavigationService();
            NavigationService = navigation;
            initializer?.RegisterTypes(navigation);
            RegisterTypes(navigation);
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
