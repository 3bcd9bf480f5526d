/*
 * Defines a XAML-backed content view and an Editor subclass that re-measures itself on every text
 * change and keeps its requested height from dropping below 120.
 */
using ALROLIN.Models;
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace ALROLIN.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelMoule : ContentView
	{
		public LabelMoule ()
		{
			InitializeComponent ();
		}
    }

    // Fixes an w10 editor control height adjustment quirk
    public class MyEditor : Editor
    {
        public MyEditor() : base() { TextChanged += MyEditor_TextChanged; }
        // Destructor - Destroys the Object
        ~MyEditor() { TextChanged -= MyEditor_TextChanged; }
        private void MyEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Asks the layout to recompute the editor's size after each edit.
            InvalidateMeasure();
            // This only ever raises the request, never lowers it.
            if (Height < 120) HeightRequest = 120;
        }
    }
}
