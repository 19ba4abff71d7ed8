using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;


namespace Churrasqueiro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Churrasqueiro_ListaItens_Page : ContentPage
    {
    }
}
