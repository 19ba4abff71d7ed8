/*
 * Shows the title and message from an EntidadeStatusEmpresa, closes the app when Back is pressed
 * on Android, and opens Info_Empresa_Page from a button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Mensagens_Page : ContentPage
    {
        public Mensagens_Page(EntidadeStatusEmpresa status)
        {
            InitializeComponent();
            Titulo_Label.Text = status.Titulo;
            Mensagem_Label.Text = status.Mensagem;
        }

        protected override bool OnBackButtonPressed()
        {
            // Only Android closes the app here; other platforms keep the default back handling
            // from the base class.
            if (Device.RuntimePlatform == "Android")
            {
                // The IExitApp implementation comes from whatever the platform project registered
                // with DependencyService.
                var closer = DependencyService.Get<IExitApp>();
                closer.CloseApp();
            }

            return base.OnBackButtonPressed();
        }

        private async void Info_Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Info_Empresa_Page());
        }
    }
}
