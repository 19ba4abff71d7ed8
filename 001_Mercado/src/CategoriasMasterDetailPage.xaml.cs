/*
 * Opens a department's product grid when the user picks a department in the side menu, using the
 * shared AppData and the page held in MainPageReference. The constructor stores the new instance
 * in the static pagina field and subscribes to the menu list's selection event. The handler posts
 * its work to the main thread. It then closes the menu, checks connectivity, builds a
 * ProdutoGridControl for the chosen department and hands it to OfertasGridView_Tapped.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoriasMasterDetailPage : MasterDetailPage
    {
        #region Variáveis globais
        /// <summary>
        /// Set by the constructor to the most recently built instance, so other code can reach the
        /// page statically; it stays null until one is created.
        /// </summary>
        public static CategoriasMasterDetailPage pagina;
        #endregion

        //Pagina inicial que é aberta com o menu lateral, height para a la parte de baixo do celular
        public CategoriasMasterDetailPage()
        {
               
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            CategoriasMasterDetailPage.pagina = this;
            // ItemSelected fires on every change of the selected item, including the reset to null
            // further down.
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;

        }

        #region Evento handler do clique em algum item do departamento
        //Abertura da página do departamento
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The thread only posts to the main thread, so every property and dialog touched below
            // is changed on the UI thread.
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The side menu is closed before the connectivity check, so it also closes
                        // when offline.
                        this.IsPresented = false;
                        if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                        {
                            EntidadeDepartamento departamento = e.SelectedItem as EntidadeDepartamento;
                            // The item is null when it is not an EntidadeDepartamento or when the
                            // event comes from the selection reset below.
                            if (departamento != null)
                            {
                                // Kept in AppData so the control outlives this handler; it carries
                                // the department code, the offer flag and the offer code.
                                AppData.produtoGridControl =
                                    new ProdutoGridControl(departamento.NomeDepartamento,
                                    Stylesheet.DefaultBackgroundColor, true, PageAba.None)
                                    { IdDepartamento = departamento.CodDepartamento, Cor = Stylesheet.DefaultBackgroundColor,
                                      SecaoIsOfertas = departamento.IsOferta, CodOfertaSecao = departamento.CodOferta };
                                this.MainPageReference
                                    .OfertasGridView_Tapped(AppData.produtoGridControl, EventArgs.Empty);
                            }
                            // Clearing the selection lets the same department be chosen again; the
                            // event it raises carries a null item, which the null check skips.
                            this.MasterPage.ListView.SelectedItem = null;
                        }
                        else
                            this.DisplayAlert("Sem conexão com a internet", 
                                "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
                    }
                    catch (Exception)
                    {
                        // Any exception in this block shows a generic failure message titled with
                        // the store name.
                        this.DisplayAlert(StorageEmpresa.NomeLoja, 
                            "Não foi possível selecionar o departamento.", "Ok");
                    }
                });
            }).Start();
        }
        #endregion
    }
}
