/*
 * Code-behind for a Xamarin.Forms page whose XAML markup is compiled into the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Produtos_MinhaLista_Page : ContentPage
    {
        public Produtos_MinhaLista_Page()
        {
            // Builds the controls declared in XAML; named elements are null until this runs.
            InitializeComponent();
        }
        private void Produto_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
    }
}
