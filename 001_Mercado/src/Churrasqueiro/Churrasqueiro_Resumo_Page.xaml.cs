/*
 * Summarizes a barbecue plan: the constructor fills three count labels from the home page's static
 * H, M and C. Each appearance rebuilds a Planejamento from those counts plus the adjustment page's
 * drinker and vegetarian values, then rebinds the item list to the list page's static lista. Both
 * share handlers send planejamento.GetResultToShare, and only when a connection is reported. Label
 * and list updates are posted to the main thread from a background thread.
 */
using Mercado;
using Plugin.Connectivity;
using Plugin.Settings;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Churrasqueiro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Churrasqueiro_Resumo_Page : ContentPage
    {
        /// <summary>
        /// Assigned only inside OnAppearing's queued action, so sharing relies on that action
        /// having run first.
        /// </summary>
        Planejamento planejamento { get; set; }

        public Churrasqueiro_Resumo_Page()
        {
            InitializeComponent();
            StarValues();
        }


        private void StarValues()
        {
            new System.Threading.Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Label changes must happen on the main thread, hence the
                    // BeginInvokeOnMainThread wrap.
                    QtdHomens_Result_Label.Text = Churrasqueiro_Home_Page.H.ToString();
                    QtdMulheres_Result_Label.Text = Churrasqueiro_Home_Page.M.ToString();
                    QtdCriancas_Result_Label.Text = Churrasqueiro_Home_Page.C.ToString();
                });
            })
            { IsBackground = true }.Start();
        }
        protected override void OnAppearing()
        {

            new System.Threading.Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    // Rebuilt on every appearance so changes made on the home or adjustment pages
                    // since the last visit are used.
                    planejamento = new Planejamento(Churrasqueiro_Home_Page.H, Churrasqueiro_Home_Page.M, Churrasqueiro_Home_Page.C, Churrasqueiro_Ajustes_Page.HomensBebe,
                        Churrasqueiro_Ajustes_Page.MulheresBebe, Churrasqueiro_Ajustes_Page.HomensVegeratiano, Churrasqueiro_Ajustes_Page.MulheresVegetarianas, Churrasqueiro_Ajustes_Page.CriancasVegetarianas);
                    planejamento.SetAll();

                    // Clearing first makes the list view refresh even when the same lista instance
                    // is assigned again.
                    ItensChurrasco_ListView.ItemsSource = null;
                    ItensChurrasco_ListView.ItemsSource = Churrasqueiro_ListaItens_Page.lista;
                });
            })
            { IsBackground = true }.Start();

            base.OnAppearing();


        }

        async void Share_ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Without a connection nothing is shared and an alert is shown instead.
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // Any exception from building or sending the text ends in the same alert.
                    await new ShareItem().ShareText(planejamento.GetResultToShare());
                }
                catch (Exception)
                {

                    await DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar o mecanismo de compartilhamento.", "Ok");
                }

            }
            else
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }
        /// <summary>
        /// Shares exactly what the toolbar handler shares.
        /// </summary>
        async void CompartilharListaCompras_Button_Clicked(object sender, EventArgs e)
        {

            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    await new ShareItem().ShareText(planejamento.GetResultToShare());
                }
                catch (Exception)
                {

                    await DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar o mecanismo de compartilhamento.", "Ok");
                }

            }
            else
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");


        }
    }
}
