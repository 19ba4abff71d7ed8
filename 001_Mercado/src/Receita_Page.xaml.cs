using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    /// <summary>
    /// The recipe page pushed by Receitas_Home_Page (favourite tap) and Receitas_Lista_Page (row
    /// tap). Both callers set the static Receita first; the page shows its name and photo.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Receita_Page : ContentPage
    {
        public static EntidadeReceitaResumida Receita;

        public Receita_Page()
        {
            InitializeComponent();

            BindingContext = Receita;
        }
    }
}
