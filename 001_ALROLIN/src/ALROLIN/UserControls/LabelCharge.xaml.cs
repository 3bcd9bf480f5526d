/*
 * Reusable Xamarin.Forms view whose content is built from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ALROLIN.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LabelCharge : ContentView
	{
		public LabelCharge ()
		{
			InitializeComponent ();
		}
	}
}
