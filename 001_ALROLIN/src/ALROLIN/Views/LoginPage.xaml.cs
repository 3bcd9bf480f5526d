/*
 * Code-behind for a Xamarin.Forms content page whose constructor loads its XAML layout.
 */
using ALROLIN.ViewModels;

using Xamarin.Forms;

namespace ALROLIN.Views
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }
    }
}
