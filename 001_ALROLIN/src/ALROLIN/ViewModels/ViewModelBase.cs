using Prism.Navigation;
using Prism.Mvvm;

namespace ALROLIN.ViewModels
{
    public class ViewModelBase : BindableBase, IInitialize, IDestructible, INavigationAware
    {
        /// <summary>
        /// Gets the Prism <see cref="INavigationService"/>
        /// </summary>
        protected INavigationService NavigationService { get; private set; }

        string _title;
        /// <summary>
        /// Gets or sets the Title for the <see cref="Page" /> represented by this ViewModel
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// Initializes a new instace of the <see cref="ViewModelBase" /> class
        /// </summary>
        /// <param name="navigationService">Navigation Service injected by Prism through the IoC Container</param>
        public ViewModelBase(INavigationService navigationService)
        {
             NavigationService = navigationService;
        }

        /// <summary>
        /// Initializes the properties of this ViewModel
        /// </summary>
        /// <param name="parameters">Parameters passed to this ViewModel</param>
        /// <remarks>This runs BEFORE <see cref="ViewModelBase.OnNavigatedTo(INavigationParameters)"/></remarks>
        public virtual void Initialize(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Destroys this ViewModel
        /// </summary>
        /// <remarks>This is NOT where you call your persistent storage. It should only be used to make the necessary adjustments to remove this ViewModel from memory</remarks>
        public virtual void Destroy()
        {

        }

        /// <summary>
        /// Called by the Page when navigated away from this ViewModel
        /// </summary>
        /// <param name="parameters">INavigation Paramters</param>
        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Called by the Page when the Page is navigated to this ViewModel
        /// </summary>
        /// <param name="parameters">INavigation Paramters</param>
        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {

        }
    }
}
