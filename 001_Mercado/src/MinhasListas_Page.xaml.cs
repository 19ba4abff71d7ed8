/*
 * Xamarin.Forms page code-behind: its layout comes from XAML compiled at build time, and it
 * declares handlers for a toolbar click and a list item tap.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MinhasListas_Page : ContentPage
    {
        public MinhasListas_Page()
        {
            // Builds the XAML-declared controls and their event wiring, so it must run before
            // anything touches them.
            InitializeComponent();
        }

        private void AdicionarListaCompras_ToolbarItem_Clicked(object sender, EventArgs e)
        {

        }

        private void Listas_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }
    }
}
