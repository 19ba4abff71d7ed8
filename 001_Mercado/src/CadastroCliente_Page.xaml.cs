/*
 * Runs a customer sign-up and profile-edit form. The constructor sets platform layout and prepares
 * the fields, text-changed handlers reformat input through Cliente masks, and the save handler
 * runs a chain of checks before sending either a create or an update request. Every web call here
 * follows one pattern: a new thread posts work to the UI thread, which serializes a JSON body,
 * starts an asynchronous WebClient request through the shared http field and attaches a completion
 * handler. The completion handlers shown again marshal onto the UI thread, read the "result" value
 * and then update the form, local storage or navigation.
 */
using Plugin.Connectivity;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Net;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastroCliente_Page : ContentPage
    {
        /// <summary>
        /// Static, so one value is shared by every instance of this page and outlives any single
        /// page.
        /// </summary>
        public static bool IsUsuarioAtualizado = false;
        /// <summary>
        /// Starts false, so the first Toggled event of the club switch does not fetch the club
        /// terms. The toggle handler sets it to true after every event, so later toggles to on do
        /// fetch them.
        /// </summary>
        private bool ControleIsParticipaClubeLiberado = false;
        /// <summary>
        /// Gates the server lookup for an already registered CPF in Cpf_Entry_TextChanged. While it
        /// is false, typing a complete CPF only applies the mask and sends no request.
        /// </summary>
        private bool IsLiberarValidacaoCpfExistente = false;

        #region Atributos da Pagina        

        /// <summary>
        /// Minimum password length used by the password-length check. The alert in
        /// Salvar_ButtonClicked writes the number 8 into its text separately, so that text does not
        /// follow this value.
        /// </summary>
        private readonly int caracterMinimoSenha = 8;
        private readonly int idadeMinima = 10;
        private readonly int idadeMaxima = 120;
        /// <summary>
        /// Shared client for all web calls on this page. Create, lookup and profile-load calls
        /// replace it with a new BaseServer before sending. Update, delete and club-terms calls
        /// reuse the instance that is current at that moment.
        /// </summary>
        BaseServer http = new BaseServer();

        #endregion Atributos da Pagina



        public CadastroCliente_Page()
        {
            InitializeComponent();
            InicializaPagina();
        }

        /// <summary>
        /// Layout is set first, then the fields are cleared, then the club option is set up. The
        /// choice between registering and updating runs last, after the fields are already in their
        /// reset state.
        /// </summary>
        private void InicializaPagina()
        {

            // Only UWP and iOS get special handling. UWP hides the navigation bar. iOS marks the
            // birth date as optional through its placeholder. Other platforms keep the XAML
            // defaults.
            switch (Device.RuntimePlatform)
            {
                case Device.UWP:
                    NavigationPage.SetHasNavigationBar(this, false);
                    NavigationPage.SetHasBackButton(this, true);
                    break;
                case Device.iOS:
                    DataNascimento_Entry.Placeholder = "Opcional";
                    break;
            }

            SetColorLayout();
            ResetarCamposDaPagina();
            GerenciaOpcaoClubeDeVantagens();
            GerenciarCadastrarOuAtualizar();
        }

        #region Botoes de Eventos
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: connectivity, empty fields
        /// and complete CPF, CPF validity, full name, birth date and both phones, email, password
        /// length, and then matching passwords. This method shows an alert and moves focus only for
        /// the CPF, name, email and password-length failures. If the empty-field, date/phone or
        /// password-match checks fail, this method itself shows nothing.
        /// </summary>
        private void Salvar_ButtonClicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (IsValidateControlsEmpty() && IsCpfCampoCompleted() )
                {
                    if (Cliente.IsCpf(Cpf_Entry.Text))
                    {
                        if (Cliente.IsValidateNomeCompleto(NomeCompleto_Entry.Text))
                        {
                            if (this.ValidaDateNascimento() && IsValidateTelefoneCelular() && IsValidateTelefonefixo())
                            {
                                if (Cliente.ValidaEnderecoEmail(Email_Entry.Text))
                                {
                                    if (IsValidateSenhaCount())
                                    {
                                        if (IsValidateSenhaEquals())
                                        {
                                            // The mode depends only on the exact button caption.
                                            // "Atualizar" sends an update. Any other caption sends
                                            // a new registration, and that path also requires the
                                            // terms-of-use and privacy acceptance check to pass.
                                            if (Salvar_Button.Text == "Atualizar")
                                            {
                                                AtualizarUsuario_Web();
                                            }
                                            else if (Valida_TermosUso_PoliticaPrivacidade())
                                            {
                                                CadastrarUsuario_Web();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DisplayAlert("Atenção", "Senha deve conter no minimo 8 Caracteres.", "Ok");
                                        Senha_Entry.Focus();
                                    }
                                }
                                else
                                {
                                    DisplayAlert("Atenção", "Email inválido.", "Ok");
                                    Email_Entry.Focus();
                                }
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Digite seu NOME COMPLETO.", "Ok");
                            NomeCompleto_Entry.Focus();
                        }
                    }
                    else
                    {
                        DisplayAlert("Atenção", "CPF inválido", "Ok");
                        Cpf_Entry.Focus();
                    }


                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// Opens the terms-of-use address kept in Storage.
        /// </summary>
        private void TermosDeUso_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            AbrirUrl(Storage.TermosUso_Url);
        }

        /// <summary>
        /// Opens the privacy-policy address kept in Storage.
        /// </summary>
        private void Privacidade_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            AbrirUrl(Storage.Privacidade_Url);
        }

        /// <summary>
        /// A tap on the club label always requests the club terms, whatever the switch state and
        /// whatever ControleIsParticipaClubeLiberado holds.
        /// </summary>
        private void PaticiparClube_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            RecuperarTextoTermosDeUsoClube_Web();
        }
        #endregion Botoes de Eventos

        #region Metodos Eventos Componentes

        /// <summary>
        /// Shows the helper container while any entry wired to this handler has focus.
        /// Entry_Unfocused hides it again.
        /// </summary>
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            AuxiliaScroll_Container.IsVisible = true;
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            AuxiliaScroll_Container.IsVisible = false;
        }
        #endregion Metodos Eventos Componentes



        #region Toolbar
        private void Excluir_MinhaConta_ToolbarItem_Clicked(object sender, EventArgs e)
        {
            OnAlertDeletarClicked();
        }
        #endregion Toolbar

        #region Senha e Confirmar Senha visivel, Esta setado na Xaml o caminho de cada Icone
        /// <summary>
        /// Flips the masking first, then picks the icon from the new state: a masked password shows
        /// Olho_Nao and a visible one shows Olho_Sim. Focus goes back to the entry so typing can
        /// continue.
        /// </summary>
        private void Senha_IsVisivel_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            Senha_Entry.IsPassword = !Senha_Entry.IsPassword;



            Olho_Senha_Image.Source = Senha_Entry.IsPassword ? "Olho_Nao_Icon32x.jpg" : "Olho_Sim_Icon32x.jpg";
            Senha_Entry.Focus();
        }

        /// <summary>
        /// Same toggle as for the password, applied to the confirmation entry and its own icon.
        /// </summary>
        private void ConfirmaSenha_IsVisivel_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            ConfirmaSenha_Entry.IsPassword = !ConfirmaSenha_Entry.IsPassword;

            Olho_ConfirmarSenha_Image.Source = ConfirmaSenha_Entry.IsPassword ? "Olho_Nao_Icon32x.jpg" : "Olho_Sim_Icon32x.jpg";
            ConfirmaSenha_Entry.Focus();
        }
        #endregion Senha e Confirmar Senha visivel, Esta setado na Xaml o caminho de cada Icone


        /// <summary>
        /// Only turning the switch on can fetch the terms, and only after the first toggle event
        /// has passed. For example, the first event is ignored even if it turns the switch on, a
        /// later on-toggle fetches the terms, and an off-toggle never does.
        /// </summary>
        private void IsPaticiparClube_Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value == true && ControleIsParticipaClubeLiberado)
            {
                RecuperarTextoTermosDeUsoClube_Web();

            }
            ControleIsParticipaClubeLiberado = true;
        }

        /// <summary>
        /// The mask returns the Entry, which is assigned back to Cpf_Entry. The length test then
        /// compares the masked text against MaxLength, so the lookup fires only once the formatted
        /// CPF has every character. A CPF that fails Cliente.IsCpf at that point gets an alert
        /// instead of a request.
        /// </summary>
        private void Cpf_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            Cpf_Entry = Cliente.MaskCPF(Cpf_Entry, e);

            if (Cpf_Entry.Text.Length == Cpf_Entry.MaxLength && IsLiberarValidacaoCpfExistente)
            {
                if (Cliente.IsCpf(Cpf_Entry.Text))
                {
                    DCPessoa dCPessoa = new DCPessoa();
                    dCPessoa.IdEmpresa = StorageEmpresa.IdEmpresa;
                    // The server receives the CPF without its mask, together with the store's
                    // company id.
                    dCPessoa.CPF = Cliente.RemoveMask(Cpf_Entry.Text);

                    IsExisteCadastroPessoaComEsse_CPF_Web(dCPessoa);
                }
                else
                {
                    DisplayAlert("Atenção", "CPF inválido!", "OK");
                }

            }

        }

        /// <summary>
        /// The birth date is reformatted by Cliente's date mask on every change.
        /// </summary>
        private void DataNascimento_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataNascimento_Entry = Cliente.Mask_DataAniversario(DataNascimento_Entry, e);
        }

        /// <summary>
        /// The mobile number is reformatted by Cliente's mobile mask on every change.
        /// </summary>
        private void TelCelular_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            TelCelular_Entry = Cliente.Mask_TelefoneCelular(TelCelular_Entry, e);
        }

        /// <summary>
        /// The landline number is reformatted by Cliente's landline mask on every change.
        /// </summary>
        private void TelFixo_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            TelFixo_Entry = Cliente.Mask_TelefoneFixo(TelFixo_Entry, e);
        }

        /// <summary>
        /// Moves focus along a fixed chain by the sender's ClassId: Cpf, NomeCompleto,
        /// DataNascimento, TelCelular, TelFixo, Email, Senha, ConfirmaSenha. The last step only
        /// unfocuses, which closes the chain. A ClassId not listed does nothing.
        /// </summary>
        private void Entry_Completed(object sender, EventArgs e)
        {

            switch ((sender as Entry).ClassId)
            {
                case "Cpf":
                    NomeCompleto_Entry.Focus();
                    break;
                case "NomeCompleto":
                    DataNascimento_Entry.Focus();
                    break;
                case "DataNascimento":
                    TelCelular_Entry.Focus();
                    break;
                case "TelCelular":
                    TelFixo_Entry.Focus();
                    break;

                case "TelFixo":
                    Email_Entry.Focus();
                    break;

                case "Email":
                    Senha_Entry.Focus();
                    break;

                case "Senha":
                    ConfirmaSenha_Entry.Focus();
                    break;

                case "ConfirmaSenha":
                    ConfirmaSenha_Entry.Unfocus();
                    break;

            }
        }

        /// <summary>
        /// After the gender picker closes, focus jumps to the email field.
        /// </summary>
        private void Sexo_Picker_Unfocused(object sender, FocusEventArgs e)
        {
            Email_Entry.Focus();
        }

        private void DataNascimento_DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            AuxiliaScroll_Container.IsVisible = false;
        }

        /// <summary>
        /// When the password reaches its maximum length, focus moves to the confirmation entry on
        /// its own. Both labels are refreshed on every change so the match indicator follows each
        /// keystroke.
        /// </summary>
        private void Senha_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Senha_Entry.Text.Length == Senha_Entry.MaxLength)
            {
                ConfirmaSenha_Entry.Focus();
            }

            SetTextInfoSenhaLabel(Senha_Titulo_Label, Senha_Entry, "Senha");
            IsIguaisTextInfoSenhaLabel();
        }

        /// <summary>
        /// Refreshes the confirmation label and re-checks whether the two passwords match after
        /// every change.
        /// </summary>
        private void ConfirmaSenha_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetTextInfoSenhaLabel(SenhaConfirma_Titulo_Label, ConfirmaSenha_Entry, "Confirmar senha");
            IsIguaisTextInfoSenhaLabel();
        }

        /// <summary>
        /// Runs after a successful registration. If the stored push app id passes validation, this
        /// device is sent for push registration. Otherwise the saved-on-server flag is cleared and
        /// the device is set up again.
        /// </summary>
        private void GerenciaPush()
        {
            new Thread(new ThreadStart(delegate

            {

                Device.BeginInvokeOnMainThread(
                   new Action(() =>
                   {



                       if (GerenciaOneSignal.IsAppIdOneSignalValido())
                       {
                           GerenciaUsuarioOneSignal gerenciaUsuarioOneSignal = new GerenciaUsuarioOneSignal();
                           gerenciaUsuarioOneSignal.EnviarDisposivoPush();
                       }
                       else
                       {
                           StorageUsuario.IsAppIdOneSignalSalvoNoServido = false;
                           GerenciaOneSignal.SetDispositivo();
                       }
                   }));


            })).Start();
        }

        #region Métodos HTTP
        /// <summary>
        /// Loads the stored user's profile by posting StorageUsuario.UserID under the key
        /// codPessoa. When offline it does nothing. Any exception while building or sending the
        /// request is silently ignored.
        /// </summary>
        private void RecuperarUsuario_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(delegate

                {
                    Device.BeginInvokeOnMainThread(
                       new Action(() =>
                       {
                           try
                           {
                               string url = http.GetUrl(Cliente.UrlGetPessoa);
                               string json_Entrada = JsonManager.PostSerialize("codPessoa", StorageUsuario.UserID, typeof(int));

                               http = new BaseServer();
                               http.CreateWebClientPOST();
                               http.proxy.UploadStringAsync(new Uri(@url), "POST", json_Entrada);
                               http.proxy.UploadStringCompleted += RespostaWeb_RecuperarUsuario;
                           }
                           catch (Exception)
                           {

                           }
                       }));


                })).Start();
            }
        }

        /// <summary>
        /// On a non-null person, the club switch state is handled first, then the controls are
        /// filled, then the id is saved locally and the keyboard is hidden. A null result and a
        /// deserialization error both show the same load-failure alert.
        /// </summary>
        private void RespostaWeb_RecuperarUsuario(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(delegate
            {
                Device.BeginInvokeOnMainThread(
                   new Action(() =>
                   {
                       try
                       {
                           EntidadePessoa result = JsonManager.DeserializeObject<EntidadePessoa>(e.Result, "result") as EntidadePessoa;
                           if (result != null)
                           {
                               GerenciaControleLiberado(result.IsParticiparClube);
                               SetDataWebControls(result);
                               SaverUsuario_ArmazenamentoLocal(result.Id);
                               HideKeyborad();
                           }
                           else
                           {
                               DisplayAlert("Atenção", "Não foi possível carregar o usuário.\n\nTente novamente mais tarde.", "Ok");
                           }
                       }
                       catch (Exception)
                       {
                           DisplayAlert("Atenção", "Não foi possível carregar o usuário.\n\nTente novamente mais tarde.", "Ok");
                       }
                   }));
            })).Start();
        }

        /// <summary>
        /// The loading dialog opens before the request. If building or sending throws, the dialog
        /// closes here with an alert. Otherwise it stays open until RespostaWeb_CadastrarUsuario
        /// closes it.
        /// </summary>
        private void CadastrarUsuario_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(delegate

                {
                    Device.BeginInvokeOnMainThread(
                       new Action(() =>
                       {
                           DialogoCarregando(true);
                           try
                           {
                               string url = http.GetUrl(Cliente.UrlCadastrarPessoa);
                               string json_Entrada = JsonManager.PostSerialize("dcPessoa", GetDCUsuario(), typeof(DCPessoa));


                               http = new BaseServer();
                               http.CreateWebClientPOST();
                               http.proxy.UploadStringAsync(new Uri(@url), "POST", json_Entrada);
                               http.proxy.UploadStringCompleted += RespostaWeb_CadastrarUsuario;

                           }
                           catch (Exception)
                           {
                               DialogoCarregando(false);
                               DisplayAlert("Atenção", "Não foi possível cadastrar o usuário.", "Ok");
                           }
                       }));


                })).Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// A positive result is the new person's id. For example, a result of 57 stores 57 locally,
        /// starts push registration and returns to the home page. Zero or a negative value is cast
        /// to StatusCadastroPessoa and handled as a status. Any exception, including a failed
        /// request surfacing through e.Result, sends the user to the site flow. The dialog closes
        /// on every path.
        /// </summary>
        private void RespostaWeb_CadastrarUsuario(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(delegate
            {
                Device.BeginInvokeOnMainThread(
                   new Action(() =>
                   {
                       try
                       {
                           int Id_Pessoa = (int)JsonManager.DeserializeObject<int>(e.Result, "result");
                           if (Id_Pessoa > 0)
                           {
                               SaverUsuario_ArmazenamentoLocal(Id_Pessoa);
                               GerenciaPush();
                               BackHomePage();
                           }
                           else
                           {
                               StatusCadastroPessoa statusCadastroPessoa = (StatusCadastroPessoa)Id_Pessoa;
                               GerenciaStatusCadstroPessoaFisica(statusCadastroPessoa);
                           }

                       }
                       catch (Exception)
                       {
                           CasoTenhaErroNoCadastro_DirecionarParaSite();
                       }
                       DialogoCarregando(false);
                   }));
            })).Start();
        }

        /// <summary>
        /// Asks the server whether the given CPF is already registered. The loading dialog stays
        /// open until the completion handler runs.
        /// </summary>
        private void IsExisteCadastroPessoaComEsse_CPF_Web(DCPessoa dCPessoa)
        {

            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(delegate

                {
                    Device.BeginInvokeOnMainThread(
                       new Action(() =>
                       {
                           DialogoCarregando(true);
                           try
                           {
                               string url = http.GetUrl(Cliente.UrlisExisteCadastroPessoaComEsse_CPF);
                               string json_Entrada = JsonManager.PostSerialize("dcPessoa", dCPessoa, typeof(DCPessoa));


                               http = new BaseServer();
                               http.CreateWebClientPOST();
                               http.proxy.UploadStringAsync(new Uri(@url), "POST", json_Entrada);
                               http.proxy.UploadStringCompleted += RespostaWeb_IsExisteCadastroPessoaComEsse_CPF;

                           }
                           catch (Exception)
                           {
                               DialogoCarregando(false);
                               DisplayAlert("Atenção", "Não foi possível cadastrar o usuário.", "Ok");
                           }
                       }));


                })).Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// False means the CPF is free, and focus moves on to the name field. True is reported as
        /// the CPF_Cadastrado status. Errors are swallowed, but the dialog still closes.
        /// </summary>
        private void RespostaWeb_IsExisteCadastroPessoaComEsse_CPF(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(delegate
            {
                Device.BeginInvokeOnMainThread(
                   new Action(() =>
                   {
                       try
                       {
                           bool IsCPF_Cadastrado = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
                           if (!IsCPF_Cadastrado)
                           {
                               NomeCompleto_Entry.Focus();
                           }
                           else
                           {
                               GerenciaStatusCadstroPessoaFisica(StatusCadastroPessoa.CPF_Cadastrado);
                           }
                       }
                       catch (Exception)
                       {
                       }
                       DialogoCarregando(false);
                   }));
            })).Start();
        }

        /// <summary>
        /// Same flow as the CPF lookup, but it checks the email against a different endpoint.
        /// </summary>
        private void IsExisteCadastroPessoaComEsse_Email_Web(DCPessoa dCPessoa)
        {

            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(delegate

                {
                    Device.BeginInvokeOnMainThread(
                       new Action(() =>
                       {
                           DialogoCarregando(true);
                           try
                           {
                               string url = http.GetUrl(Cliente.UrlisExisteCadastroPessoaComEsse_Email);
                               string json_Entrada = JsonManager.PostSerialize("dcPessoa", dCPessoa, typeof(DCPessoa));


                               http = new BaseServer();
                               http.CreateWebClientPOST();
                               http.proxy.UploadStringAsync(new Uri(@url), "POST", json_Entrada);
                               http.proxy.UploadStringCompleted += RespostaWeb_IsExisteCadastroPessoaComEsse_Email;

                           }
                           catch (Exception)
                           {
                               DialogoCarregando(false);
                               DisplayAlert("Atenção", "Não foi possível cadastrar o usuário.", "Ok");
                           }
                       }));


                })).Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// A free email moves focus to the password. A taken one is reported as the
        /// Email_Cadastrado status. Errors are swallowed and the dialog always closes.
        /// </summary>
        private void RespostaWeb_IsExisteCadastroPessoaComEsse_Email(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(delegate
            {
                Device.BeginInvokeOnMainThread(
                   new Action(() =>
                   {
                       try
                       {
                           bool IsEmail_Cadastrado = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
                           if (!IsEmail_Cadastrado)
                           {
                               Senha_Entry.Focus();
                           }
                           else
                           {
                               GerenciaStatusCadstroPessoaFisica(StatusCadastroPessoa.Email_Cadastrado);
                           }
                       }
                       catch (Exception)
                       {
                       }
                       DialogoCarregando(false);
                   }));
            })).Start();
        }

        /// <summary>
        /// Sends the current form as a DCPessoa to the update endpoint. Unlike registration, it
        /// sends through the existing http instance instead of creating a new one.
        /// </summary>
        private void AtualizarUsuario_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(delegate

                {
                    Device.BeginInvokeOnMainThread(
                       new Action(() =>
                       {
                           DialogoCarregando(true);

                           try
                           {
                               string url = http.GetUrl(Cliente.UrlCadastrarAtualizar);
                               string json_Entrada = JsonManager.PostSerialize("dcPessoa", GetDCUsuario(), typeof(DCPessoa));

                               http.CreateWebClientPOST();
                               http.proxy.UploadStringAsync(new Uri(@url), "POST", json_Entrada);
                               http.proxy.UploadStringCompleted += RespostaWeb_AtualizarUsuario;

                           }
                           catch (Exception)
                           {
                               DialogoCarregando(false);
                               DisplayAlert("Atenção", "Não foi possível atualizar o usuário.", "Ok");
                           }
                       }));


                })).Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Any result of -1 or above counts as success. Only a positive id is saved locally. Zero
        /// and -1 skip the save but still adjust cart prices, return home and confirm. For example,
        /// 12 saves 12, -1 saves nothing but still confirms, and -2 shows the failure alert.
        /// </summary>
        private void RespostaWeb_AtualizarUsuario(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(delegate
            {
                Device.BeginInvokeOnMainThread(
                   new Action(() =>
                   {
                       try
                       {
                           int codPessoa = (int)JsonManager.DeserializeObject<int>(e.Result, "result");
                           if (codPessoa >= -1)
                           {
                               if (codPessoa > 0)
                               {
                                   SaverUsuario_ArmazenamentoLocal(codPessoa);
                               }

                               AjustarPrecosNoCarrino_Web();
                               BackHomePage();
                               // The confirmation uses the name currently held in StorageUsuario.
                               DisplayAlert(StorageEmpresa.NomeLoja,$"{StorageUsuario.NomeCompleto} seu cadastro foi atualizado.", "Ok");
                           }
                           else
                           {
                               DisplayAlert("Atenção", "Não foi possível atualizar o usuário.\n\nTente novamente mais tarde.", "Ok");
                           }
                       }
                       catch (Exception)
                       {
                           DisplayAlert("Atenção", "Não foi possível atualizar o usuário.\n\nTente novamente mais tarde.", "Ok");
                       }


                       DialogoCarregando(false);
                   }));
            })).Start();
        }

        /// <summary>
        /// Requests deletion of the account identified by StorageUsuario.UserID. It reuses the
        /// current http instance and keeps the dialog open until the reply arrives.
        /// </summary>
        private void DeletarUsuario_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(delegate

                {
                    Device.BeginInvokeOnMainThread(
                       new Action(() =>
                       {
                           DialogoCarregando(true);
                           try
                           {
                               string url = http.GetUrl(Cliente.UrlRemovePessoa);
                               string json_Entrada = JsonManager.PostSerialize("codPessoa", StorageUsuario.UserID, typeof(int));

                               http.CreateWebClientPOST();
                               http.proxy.UploadStringAsync(new Uri(@url), "POST", json_Entrada);
                               http.proxy.UploadStringCompleted += RespostaWeb_DeletarUsuario;

                           }
                           catch (Exception)
                           {
                               DialogoCarregando(false);
                               DisplayAlert("Atenção", "Não foi possível excluir o usuário.", "Ok");
                           }
                       }));


                })).Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// On true, the page first navigates home, then clears the stored user id, then shows the
        /// confirmation. The name in the message is read from StorageUsuario after the id is
        /// cleared.
        /// </summary>
        private void RespostaWeb_DeletarUsuario(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(delegate
            {
                Device.BeginInvokeOnMainThread(
                   new Action(() =>
                   {
                       try
                       {
                           bool IsExcluido = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
                           if (IsExcluido)
                           {
                               BackHomePage();

                               StorageUsuario.UserID = "";
                               DisplayAlert(StorageEmpresa.NomeLoja, $"{StorageUsuario.NomeCompleto} seu cadastro foi EXCLUIDO.", "Ok");
                           }
                           else
                           {
                               DisplayAlert("Atenção", "Não foi possível excluir o usuário.\n\nTente novamente mais tarde.", "Ok");
                           }
                       }
                       catch (Exception)
                       {
                           DisplayAlert("Atenção", "Não foi possível EXCLUIR o usuário.", "Ok");
                       }


                       DialogoCarregando(false);
                   }));
            })).Start();
        }

        /// <summary>
        /// Public so it can be called from outside the page. It fetches the club discount terms
        /// with a GET request that carries the company id in the query string. The reply goes to
        /// RespostaWeb_RecuperarTextoTermosDeUsoClube_Web. When offline, nothing happens and no
        /// alert is shown.
        /// </summary>
        public void RecuperarTextoTermosDeUsoClube_Web()
        {

            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(delegate

                {
                    Device.BeginInvokeOnMainThread(
                       new Action(() =>
                       {
                           DialogoCarregando(true);
                           try
                           {
                               // The company id is joined directly onto the relative path, and
                               // GetUrl then builds the full address from it.
                               string url = http.GetUrl("Empresa.svc/getTermoDeUsoClubeDesconto?codEmpresa=" + StorageEmpresa.IdEmpresa);

                               http.CreateWebClientGET();
                               http.proxy.DownloadStringAsync(new Uri(url));
                               http.proxy.DownloadStringCompleted += RespostaWeb_RecuperarTextoTermosDeUsoClube_Web;
                           }
                           catch (Exception)
                           {
                               DialogoCarregando(false);
                               DisplayAlert("Atenção", "Não foi possível recuperar o termo de uso.", "Ok");
                           }
                       }));


                })).Start();
            }


        }


        #endregion Métodos HTTP
    }
}
