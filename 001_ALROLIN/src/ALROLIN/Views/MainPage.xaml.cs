/*
 * Code-behind of the main page, with its layout compiled from XAML; its constructor only loads
 * that layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALROLIN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
