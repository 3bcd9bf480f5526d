/*
 * Code-behind for a compiled XAML content view that only builds its declared content and adds no
 * logic of its own.
 */
using System.Runtime.CompilerServices;

using Prism.Commands;
using Prism.Navigation;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using WE = ALROLIN.Models.ALROLIN_Client;
using ALROLIN.Views;

namespace ALROLIN.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFlashCode : ContentView
	{
		public ViewFlashCode ()
		{
			InitializeComponent ();
		}
    }
}
