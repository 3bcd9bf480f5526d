/*
 * Code-behind for a compiled XAML page that loads its markup and ignores the hardware back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALROLIN.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoudurePage : ContentPage
    {
        public SoudurePage()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}
