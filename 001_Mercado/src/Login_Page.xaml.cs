/*
 * Runs the login screen. It fills the email and password fields from saved values, checks them
 * when the user taps the button or finishes an entry, and posts the credentials as JSON through
 * BaseServer's WebClient. The completion handler hands the result to the UI thread and reads the
 * returned person's Id. On success it saves the user, refreshes the side menu, handles push
 * registration and pops to the root page. The loading overlay is shown before the request and
 * hidden once the response is handled or the request fails to start.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mercado.Models;
using System.Net;
using System.Threading;
using Plugin.Connectivity;
using Xamarin.Essentials;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login_Page : ContentPage
    {
        /// <summary>
        /// Static flag that other pages can read. It is reset to false each time a Login_Page is
        /// built and set to true just before the user goes to registration.
        /// </summary>
        public static bool IsLogin;

        /// <summary>
        /// Used first only to build the URL, then replaced in RealizarLogin_Web, so each attempt
        /// subscribes its completion handler on a new instance's proxy.
        /// </summary>
        BaseServer http = new BaseServer();

        public Login_Page()
        {
            InitializeComponent();

            InicializaPagina();
        }

        private void InicializaPagina()
        {
            IsLogin = false;

            // Only on UWP is the navigation bar hidden for this page.
            if (Device.RuntimePlatform == "UWP")
            {
                NavigationPage.SetHasNavigationBar(this, false);
                NavigationPage.SetHasBackButton(this, true);
            }

            SetColorLayout();


            // Runs after InitializeComponent so the entry controls exist when they are filled from
            // StorageUsuario.
            RecuperarEmailSenhaParaCamposPagina_ArmazenamentoLocal();
        }

        protected override bool OnBackButtonPressed()
        {
            // Back pops the whole navigation stack to the root rather than only this page.
            Navigation.PopToRootAsync();

            return base.OnBackButtonPressed();
        }

        private void Entrar_ButtonClicked(object sender, EventArgs e)
        {
            Logar();
        }

        private void Logar_Entry_Completed(object sender, EventArgs e)
        {
            Logar();
        }

        async void EsqueceuSenha_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Any failure to open the external URL ends in the alert below instead of
                // propagating.
                await Launcher.OpenAsync(Storage.RecuperaSenha_Url);
            }
            catch(Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível abrir a página neste momento.\n\nTente novamente mais tarde.", "OK");
            }
        }

        async void CadastrarUsuario_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Set before the push so it is already true while the registration page loads.
            IsLogin = true;

            await Navigation.PushAsync(new CadastroCliente_Page());

            // Login is removed after the push, so going back from registration does not return
            // here.
            Navigation.RemovePage(this);
        }

        private void RealizarLogin_Web()
        {
            // Connectivity is checked again here, although Logar has already checked it.
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogoCarregando(true);

                try
                {
                    string url = http.GetUrl("Pessoas.svc/logar");

                    string content = JsonManager.PostSerialize("dcLogin", GetDCLogin(), typeof(DCLogin));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    // The catch only covers errors while building or starting the request;
                    // failures of the request itself reach the completed handler through e.Result.
                    http.proxy.UploadStringAsync(new Uri(url), "POST", content);
                    http.proxy.UploadStringCompleted += RespostaWeb_RealizarLogin;
                }
                catch(Exception)
                {
                    DialogoCarregando(false);
                    DisplayAlert("Atenção", "Não foi possível realizar o login.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void RespostaWeb_RealizarLogin(object sender, UploadStringCompletedEventArgs e)
        {
            // The new thread only marshals straight back to the main thread, so the parsing,
            // storage writes and alerts all run on the UI thread.
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Reading e.Result throws when the upload failed or was cancelled, which
                        // lands in the catch below.
                        var cliente = JsonManager.DeserializeObject<EntidadePessoa>(e.Result, "result") as EntidadePessoa;

                        if (cliente != null)
                        {
                            // A positive Id is a successful login, -1 means inactive or
                            // unregistered, and 0 or any other value, or a null result, is
                            // reported as bad credentials.
                            if (cliente.Id > 0)
                            {
                                StorageUsuario.AceiteCidadesEntregaOuRetiradaEmLoja = false;

                                // Order matters: the trimmed entry values are saved first, then
                                // SalvarUsuario overwrites Login and Senha with the server's Email
                                // and Senha.
                                SalvarEmailSenha_ArmazenamentoLocal();
                                SalvarUsuario_ArmazenamentoLocal(cliente);

                                if (CategoriasMasterDetailPageMaster.menuLateral != null)
                                {
                                    CategoriasMasterDetailPageMaster.menuLateral.ManagerDesconectarUsusario();
                                }

                                // IsUsuarioAtualizado is flagged only when the club is active and
                                // the cart holds at least one product.
                                if ((Storage.IsClubeDaEmpresaAtivo == true) && (ManagerCarrinho.produtoViewModel_Carrinho != null) && (ManagerCarrinho.produtoViewModel_Carrinho.Produtos != null) && (ManagerCarrinho.produtoViewModel_Carrinho.Produtos.Count > 0))
                                {
                                    CadastroCliente_Page.IsUsuarioAtualizado = true;
                                }

                                GerenciaPush();

                                VoltarParaPaginaPrincipal();

                                // The greeting is shown after the pop to root has been started.
                                DisplayAlert("Seja Bem-vindo!", string.Format("Olá {0}", cliente.Nome), "Ok");
                            }
                            else if (cliente.Id == -1)
                            {
                                DisplayAlert("Atenção", "Este usúario esta inativo, excluido ou ainda não foi cadastrado.", "Ok");
                            }
                            else
                            {
                                DisplayAlert("Atenção", "E-MAIL ou SENHA inválido.", "Ok");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "E-MAIL ou SENHA inválido.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível realizar o login.", "Ok");
                    }

                    // Runs after both the success path and the catch, so the overlay is always
                    // cleared.
                    DialogoCarregando(false);
                });

            }).Start();
        }

        private void GerenciaPush()
        {
            // With a valid OneSignal app id the device is sent for this user; otherwise only
            // SetDispositivo is called.
            if (GerenciaOneSignal.IsAppIdOneSignalValido())
            {
                var gerOneSignal = new GerenciaUsuarioOneSignal();
                gerOneSignal.EnviarDisposivoPush();
            }
            else
            {
                GerenciaOneSignal.SetDispositivo();
            }
        }

        private DCLogin GetDCLogin()
        {
            // IdEmpresa is sent with the credentials, so the login is tied to the company in
            // StorageEmpresa.
            var obj = new DCLogin()
            {
                Email = Email_Entry.Text,
                Senha = Senha_Entry.Text,
                IdEmpresa = StorageEmpresa.IdEmpresa
            };

            return obj;
        }

        private void SetColorLayout()
        {
            this.BackgroundColor = Stylesheet.BackgroundColor;
        }

        /// <summary>
        /// Despite the name, returns true when both fields are filled, and otherwise alerts and
        /// focuses the first empty field.
        /// </summary>
        private bool IsControlesDaPaginaVazio()
        {
            if (Email_Entry.Text.Trim() != string.Empty)
            {
                // The password is not trimmed here, so a password of only spaces passes this
                // check.
                if (Senha_Entry.Text != string.Empty)
                {
                    return true;
                }
                else
                {
                    DisplayAlert("Atenção!", "Campo senha em branco.", "Ok");
                    Senha_Entry.Focus();
                }
            }
            else
            {
                DisplayAlert("Atenção!", "Campo Login em branco.", "Ok");
                Email_Entry.Focus();
            }

            return false;
        }

        private bool IsEmailValido()
        {
            bool IsValido = Cliente.ValidaEnderecoEmail(Email_Entry.Text);

            if (!IsValido)
            {
                DisplayAlert("Atenção", "Email inválido.", "Ok");
                Email_Entry.Focus();
            }

            return IsValido;
        }

        private void RecuperarEmailSenhaParaCamposPagina_ArmazenamentoLocal()
        {
            Email_Entry.Text = StorageUsuario.Login;
            Senha_Entry.Text = StorageUsuario.Senha;
        }

        private void SalvarEmailSenha_ArmazenamentoLocal()
        {
            // Only the email is checked before saving, and both values are trimmed on save.
            if (Email_Entry.Text != string.Empty)
            {
                StorageUsuario.Login = Email_Entry.Text.Trim();
                StorageUsuario.Senha = Senha_Entry.Text.Trim();
            }
        }

        private void SalvarUsuario_ArmazenamentoLocal(EntidadePessoa cliente)
        {
            StorageUsuario.UserID = cliente.Id.ToString();

            StorageUsuario.Cpf = cliente.CPF;
            StorageUsuario.NomeCompleto = cliente.Nome;
            StorageUsuario.DataNascimento = StorageUsuario.GetDataOrDefault(cliente.DataNascimento);
            StorageUsuario.TelefoneCelular = cliente.TelCelular;
            StorageUsuario.TelefoneFixo = cliente.TelFixo;
            StorageUsuario.Login = cliente.Email;
            StorageUsuario.Senha = cliente.Senha;
            Storage.IsUsuarioParticipaClube = cliente.IsParticiparClube;
            StorageUsuario.IsReceberEmails = cliente.IsReceberPublicidade;
        }

        private void DialogoCarregando(bool valor)
        {
            Progress_Dialog.IsVisible = valor;
            Load_ActivityIndicator.IsRunning = valor;
        }

        private void VoltarParaPaginaPrincipal()
        {
            Navigation.PopToRootAsync();
        }

        private void Logar()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Short-circuit evaluation means the email format is checked only after both
                // fields pass, so at most one alert appears.
                if (IsControlesDaPaginaVazio() && IsEmailValido())
                {
                    RealizarLogin_Web();
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }
    }
}
