/*
 * Shows the store's address and phone numbers and turns taps into outside actions: the address
 * opens a map search, each phone row opens the dialer, and the WhatsApp tap opens a chat link for
 * the mobile number. The constructor fills the labels from stored values and only then hides phone
 * rows, so that order matters. Launch or dial failures are caught and shown as an alert.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Info_Empresa_Page : ContentPage
	{
        public Info_Empresa_Page ()
        {
            InitializeComponent ();

            SetValues();
            // Must run after SetValues, because each row's visibility is read from the label text
            // that SetValues writes.
            GerenciaExistenciaTelefone();
        }

        private void GerenciaExistenciaTelefone()
        {
            TelFixo_Grid.IsVisible = TelefoneFixo_Label.Text != "";
            TelCelular_Grid.IsVisible = TelefoneCelular_Label.Text != "";
        }

        private void SetValues()
        {
            // The stored address JSON is parsed separately for each of the two labels.
            LogradouroNumero_Loja_label.Text    = Endereco.GetEnderecoFromJsonString(Storage.EnderecoEmpresaJson).LogradouroNumero;
            BairroCidadeEstado_Loja_label.Text  = Endereco.GetEnderecoFromJsonString(Storage.EnderecoEmpresaJson).BairroCidadeEstado;
            TelefoneFixo_Label.Text             = StorageEmpresa.TelefoneLoja;
            TelefoneCelular_Label.Text          = StorageEmpresa.TelefoneCelularLoja;
        }

        private void Endereco_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            OpenUrlAppMaps(LogradouroNumero_Loja_label.Text, BairroCidadeEstado_Loja_label.Text);
        }

        private async void TelCelular_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Any exception from stripping or dialing, including a null stored number, ends in
                // the alert instead of escaping the handler.
                PhoneDialer.Open(GetTefefoneSemMascara(StorageEmpresa.TelefoneCelularLoja));
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível realizar a ligação neste momento.", "OK");
            }
        }

        private async void TelFixo_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                PhoneDialer.Open(GetTefefoneSemMascara(StorageEmpresa.TelefoneLoja));
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível realizar a ligação neste momento.", "OK");
            }
        }

        private void SetNotaInfoFuncaoLigarTelefoneDevice()
        {
            NotaTelefoneDevice_Grid.IsVisible = Device.Idiom == TargetIdiom.Phone || Device.Idiom == TargetIdiom.TV;
        }

        private string GetTefefoneSemMascara(string telefone)
        {
            // Only parentheses, hyphens and spaces are removed, so "(11) 98765-4321" becomes
            // "11987654321"; dots or a leading plus sign would stay.
            return telefone.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "").Trim();
        }

        private async void OpenUrlAppMaps(string logradouroNumero, string bairroCidadeEstado)
        {
            try
            {
                // The two address parts are joined with one space to form the place path of the
                // map URL.
                await Launcher.OpenAsync($"https://www.google.com.br/maps/place/{logradouroNumero} {bairroCidadeEstado}");
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível abrir a página neste momento.\n\nTente novamente mais tarde.", "OK");
            }
        }

        private async void WhatsApp_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // "+55" is put before the stripped digits, so "(11) 98765-4321" gives
                // phone=+5511987654321.
                await Launcher.OpenAsync(string.Format($"https://api.whatsapp.com/send?phone=+55" + GetTefefoneSemMascara(StorageEmpresa.TelefoneCelularLoja)));
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível abrir a página neste momento.\n\nTente novamente mais tarde.", "OK");
            }
        }
	}
}
