/*
 * Runs the Prism app's startup and registers its pages for navigation. OnInitialized prepares the
 * database through DataIOHelper, loads timestamps and configuration, and, when check_connection
 * passes, waits for ReadDataAsync and keeps its result in the static status flag before opening
 * the login page. The static fields hold values that any page can read.
 */
using System;
using System.Threading.Tasks;
using ALROLIN.Helpers;
using ALROLIN.Models;
using ALROLIN.Views;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using SQLite;
using Xamarin.Forms;

namespace ALROLIN
{
    public partial class App : PrismApplication
    {
        public static IdentificationProduit DecodeDataMatrix =new IdentificationProduit() ;
        public static string LABEL_STATUS_OK = "OK";
        public static string LABEL_STATUS_FAILED = "Erreur";
        public static string UserName;
        public static bool ControlValid = false;
        public static bool status;
        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override async void OnInitialized()
        {
            InitializeComponent();
            
            CreateTableResult result = DataIOHelper.createDatabase();
            DataIOHelper.SetDataDirectory();
            // Timestamps are deleted only when the table was just created, not when it already
            // existed.
            if (result == CreateTableResult.Created)
            {
                DataIOHelper.DeleteTimestamps();
            }

            DataIOHelper.LoadTimestamps();
            DataIOHelper.LoadConfig();
            if (DataIOHelper.check_connection())
            {
                // Wait blocks startup until ReadDataAsync finishes, so status is set before
                // navigation begins.
                Task.Run(async () =>
                {
                    status = await DataIOHelper.ReadDataAsync();
                }).Wait();
                
            }
            
            // This path resolves only because NavigationPage and LoginPage are registered in
            // RegisterTypes.
            await NavigationService.NavigateAsync("NavigationPage/LoginPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<LoginPage>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<SoudurePage>();
            containerRegistry.RegisterForNavigation<MeulagePage>();
        }
    }
}
