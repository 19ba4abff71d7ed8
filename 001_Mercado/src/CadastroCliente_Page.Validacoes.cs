/*
 * Holds the helpers of the customer sign-up and profile page: web callbacks, conversion between
 * form fields and stored user data, field-by-field validation, and layout and navigation switches.
 * Form values go through GetDCUsuario into a DCPessoa, which SaverUsuario_ArmazenamentoLocal
 * writes to StorageUsuario; RecuperarUsuarioParaCamposDaPagina_ArmazenamentoLocal and
 * SetDataWebControls fill the entries back from storage or a server entity. The validators share
 * one pattern: return true on success, otherwise show an alert, often move focus to the offending
 * entry, and return false, so callers can chain them and stop at the first failure. The
 * Salvar_Button text set by GerenciarCadastrarOuAtualizar later tells BackHomePage whether the
 * page was in new-account or update mode.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Net;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class CadastroCliente_Page : ContentPage
    {
        #region ONRESPONSE_RECUPERAR_TEXTO_TERMOS_CLUBE
        /// <summary>
        /// Completion handler for the download of the club's terms of use. Reading e.Result throws
        /// when the download failed or was cancelled, and the catch below turns that into the same
        /// alert as a null result.
        /// </summary>
        private void RespostaWeb_RecuperarTextoTermosDeUsoClube_Web(object sender, DownloadStringCompletedEventArgs e)
        {
            // The worker thread immediately posts everything back to the UI thread, because alerts
            // and control changes must run on the main thread.
            new Thread(() =>
            {
                // Lets call on the main UI thred - SE ALGUM RETORNO
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // JsonManager is asked for the "result" member of the response, and the
                        // value is cast with "as", so a different type gives null instead of an
                        // exception.
                        EntidadeClube listaClubeDeVantagens = JsonManager.DeserializeObject<EntidadeClube>(e.Result, "result") as EntidadeClube;

                        if (listaClubeDeVantagens != null)
                        {
                            // Shows the terms in an accept or decline dialog, which then sets the
                            // club switch.
                            MostrarMensagemTermosClube(listaClubeDeVantagens.TermosDeUso);
                        }
                        else
                        {
                            DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar o termo de uso.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar o termo de uso.", "Ok");
                    }

                    // Runs after success and after both failure paths, so the loading overlay is
                    // always hidden once the response is handled.
                    DialogoCarregando(false);
                });
            }).Start();
        }
        #endregion ONRESPONSE_RECUPERAR_TEXTO_TERMOS_CLUBE

        #region ONRESPONSE_CALCULA_PRECO_CLUBE_DE_VANTAGENS
        // >>> AJUSTAR PREÇOS CASO PARTICIPEM DO CLUBE DE VANTAGENS
        private async void AjustarPrecosNoCarrino_Web()
        {
            // >>> CASO ESTEJA ATIVO O CLUBE DE VANTAGENS
            if (Storage.IsClubeDaEmpresaAtivo && ManagerCarrinho.produtoViewModel_Carrinho != null && ManagerCarrinho.produtoViewModel_Carrinho.Produtos != null && ManagerCarrinho.produtoViewModel_Carrinho.Produtos.Count > 0 && CrossConnectivity.Current.IsConnected)
            {
                // The booleans are formatted by string.Format as "True" or "False", so the service
                // gets the current club membership as that text.
                string url = string.Format("Carrinho.svc/ajustaPrecoDeCompra?codPedidoCarrinho={0}&codFilial={1}&isClienteParticipaClube={2}", StoragePedido.IdCarrinho, StorageEmpresa.IdFilial, Storage.IsUsuarioParticipaClube);
                // The returned bool is not read; the flag below is set as soon as the request
                // completes.
                await http.GetBoolHttpAsync(url);
                IsUsuarioAtualizado = true;
            }
        }
        #endregion ONRESPONSE_CALCULA_PRECO_CLUBE_DE_VANTAGENS

        #region RECURSOS_ANEXOS

        #region PEGAR_PARAMETROS
        /// <summary>
        /// Builds the DCPessoa sent to the server from the current entries and switches. Id is 0
        /// for a user not yet stored (empty UserID), otherwise the stored id parsed as an int. CPF
        /// and phones lose their input masks, the name is trimmed, and the birth date is null when
        /// the entry is blank.
        /// </summary>
        private DCPessoa GetDCUsuario()
        {
            return new DCPessoa()
            {
                Id = (StorageUsuario.UserID == "" ? 0 : int.Parse(StorageUsuario.UserID)),
                CPF = Cliente.RemoveMask(Cpf_Entry.Text),
                Nome = NomeCompleto_Entry.Text.Trim(),
                DataNascimento = GetDataOrNull(DataNascimento_Entry.Text),
                TelCelular = Cliente.RemoveMask(TelCelular_Entry.Text),
                TelFixo = Cliente.RemoveMask(TelFixo_Entry.Text),
                Email = Email_Entry.Text,
                Senha = Senha_Entry.Text,
                IsParticiparClube = IsPaticiparClube_Switch.IsToggled,
                IsReceberPublicidade = IsReceberEmail_Switch.IsToggled,
                IdEmpresa = StorageEmpresa.IdEmpresa,
                Dispositivo = FinalizaPedido_Page.GetTipoDispositivo(),
            };
        }
        /// <summary>
        /// Converts the date string kept in a DCPessoa back to a DateTime for storage. Null or
        /// whitespace gives StorageUsuario.DataDefault's date, which GetDataManagerStorageSaved
        /// later treats as no birth date.
        /// </summary>
        private DateTime GetDataOuVazio(string data)
        {
            if (data == null)
            {
                return StorageUsuario.DataDefault.Date;
            }

            return (data.Trim().Length == 0 ? StorageUsuario.DataDefault.Date : GetData(data));
        }
        /// <summary>
        /// Inverse of the save step: a stored birth date equal to DataDefault gives an empty entry;
        /// otherwise the current culture's short date has its slashes removed, e.g. 25/12/1990
        /// becomes 25121990, the digits-only form the entry holds.
        /// </summary>
        private string GetDataManagerStorageSaved()
        {
            return StorageUsuario.DataNascimento.Date == StorageUsuario.DataDefault ? string.Empty : StorageUsuario.DataNascimento.ToShortDateString().Replace("/", "");
        }
        /// <summary>
        /// Dashes become slashes before parsing with the current culture, so 25-12-1990 parses like
        /// 25/12/1990. Invalid text throws FormatException.
        /// </summary>
        private DateTime GetData(string data) => DateTime.Parse(data.Replace("-", "/"));
        /// <summary>
        /// Normalizes a server date for the birth date entry: null or empty gives an empty string,
        /// anything else is parsed and stripped of slash and dash separators.
        /// </summary>
        private string GetDataLimpaIsNotNullEmpty(string data)
        {
            return string.IsNullOrEmpty(data) ? string.Empty : GetData(data).ToShortDateString().Replace("/", "").Replace("-", "");
        }
        /// <summary>
        /// Blank input gives null so the server receives no birth date; otherwise the text is
        /// parsed and re-emitted as the culture's short date.
        /// </summary>
        private string GetDataOrNull(string data)
        {
            return data.Trim().Length == 0 ? null : GetData(data).ToShortDateString();
        }
        #endregion PEGAR_PARAMETROS

        #region GERENCIAMENTO_GERAL_DO_CADSTRO_DO_USUARIO_FISICO_web
        /// <summary>
        /// Reacts to a sign-up status returned by the server. In each dialog the first button
        /// returns true.
        /// </summary>
        private async void GerenciaStatusCadstroPessoaFisica(StatusCadastroPessoa status)
        {
            switch (status)
            {
                case StatusCadastroPessoa.Email_Cadastrado:
                    // Email already in use: the first button opens the password recovery page, the
                    // second returns focus to the email entry.
                    if (await DisplayAlert("Atenção", "Email já cadastrado, tente outro email ou recupere sua senha", "Recuperar senha", "Tentar outro email"))
                    {
                        RecuperarSenha();
                    }
                    else
                    {
                        Email_Entry.Focus();
                    }
                    break;
                case StatusCadastroPessoa.CPF_Cadastrado:
                    // CPF already in use: either go to the login page or return to the CPF entry.
                    if (await DisplayAlert("CPF JÁ CADASTRADO!", "O que deseja fazer?", "REALIZAR LOGIN", "TENTAR OUTRO CPF"))
                    {
                        await Navigation.PushAsync(new Login_Page());
                    }
                    else
                    {
                        Cpf_Entry.Focus();
                    }
                    break;
                default:
                    // Any other status is treated as a failed sign-up and offers the website
                    // route.
                    CasoTenhaErroNoCadastro_DirecionarParaSite();
                    break;
            }
        }
        #endregion GERENCIAMENTO_GERAL_DO_CADSTRO_DO_USUARIO_FISICO_web

        #region RECUPERAR_SENHA_UTILS
        /// <summary>
        /// Opens the password recovery URL in the system browser; if the launcher throws, the user
        /// gets a retry-later alert.
        /// </summary>
        private async void RecuperarSenha()
        {
            try
            {
                await Xamarin.Essentials.Launcher.OpenAsync(Storage.RecuperaSenha_Url);

            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível abrir a página neste momento.\n\nTente novamente mais tarde.", "OK");
            }
        }
        #endregion RECUPERAR_SENHA_UTILS

        #region SET_INFORMACOES_CAMPOS

        // >>> MÉTODO PARA RESETAR OS CAMPOS E RECARREGAR A PÁGINA TIPO NOVO
        private void ResetarCamposDaPagina()
        {
            // Clears every text entry and both consent switches; the club and email switches keep
            // their state.
            Cpf_Entry.Text = string.Empty;
            NomeCompleto_Entry.Text = string.Empty;
            TelCelular_Entry.Text = string.Empty;
            TelFixo_Entry.Text = string.Empty;
            DataNascimento_Entry.Text = string.Empty;
            Email_Entry.Text = string.Empty;
            Senha_Entry.Text = string.Empty;
            ConfirmaSenha_Entry.Text = string.Empty;
            IsTermosUso_Switch.IsToggled = false;
            IsPrivacidade_Switch.IsToggled = false;
        }
        /// <summary>
        /// Fills the form from a server entity. The password goes into both password entries so the
        /// match check passes without retyping.
        /// </summary>
        private void SetDataWebControls(EntidadePessoa cliente)
        {
            Cpf_Entry.Text = cliente.CPF;
            NomeCompleto_Entry.Text = cliente.Nome;
            TelCelular_Entry.Text = cliente.TelCelular;
            TelFixo_Entry.Text = cliente.TelFixo;
            // The server date is reduced to digits so it fits the birth date entry's format.
            DataNascimento_Entry.Text = GetDataLimpaIsNotNullEmpty(cliente.DataNascimento);
            Email_Entry.Text = cliente.Email;
            Senha_Entry.Text = cliente.Senha;
            ConfirmaSenha_Entry.Text = cliente.Senha;
            IsPaticiparClube_Switch.IsToggled = cliente.IsParticiparClube; // Default depende da empresa
            IsReceberEmail_Switch.IsToggled = cliente.IsReceberPublicidade; // Default true
        }
        /// <summary>
        /// Updates a password title label as a live character counter. Empty text restores the
        /// plain gray title. Otherwise the count is appended, singular for one character ("[1
        /// caracter digitado]") and plural above that ("[5 caracteres digitados]"), in bold, red
        /// while below caracterMinimoSenha and blue once it is reached.
        /// </summary>
        private void SetTextInfoSenhaLabel(Label titulo, Entry campo, string nomeCampo)
        {
            if (campo.Text.Length == 0)
            {
                titulo.Text = nomeCampo;
                titulo.TextColor = Color.Gray;
                titulo.FontAttributes = FontAttributes.None;
            }
            else
            {
                bool isCaracterPlural = campo.Text.Length > 1;
                titulo.Text = ($"{nomeCampo} [{campo.Text.Length} caracter{(isCaracterPlural ? "es" : "")} digitado{(isCaracterPlural ? "s" : "")}]");

                titulo.TextColor = campo.Text.Length < caracterMinimoSenha ? Color.Red : Color.Blue;
                titulo.FontAttributes = FontAttributes.Bold;
            }
        }

        // >>> CONFIGURAÇÃO CHEFE, A INFAME GAMBIARRA DAS BOXVIEW
        private void SetColorLayout()
        {
            // Only runs on UWP. The negative left margins pull the labels left over neighbouring
            // views and the white backgrounds cover what lies beneath; the negative top margins
            // move each row up by 8.
            if (Device.RuntimePlatform == "UWP")
            {
                IsReceberEmail_Label.BackgroundColor = Color.White;
                IsReceberEmail_Label.Margin = new Thickness(-110, 0, 0, 0);

                IsTermosUso_Label.BackgroundColor = Color.White;
                IsTermosUso_Label.Margin = new Thickness(-110, -8, 0, 0);
                IsTermosUso2_Label.Margin = new Thickness(-30, -8, 0, 0);
                IsTermosUso_Switch.Margin = new Thickness(0, -8, 0, 0);

                IsPrivacidade_Label.BackgroundColor = Color.White;
                IsPrivacidade_Label.Margin = new Thickness(-110, -8, 0, 0);
                IsPrivacidade2_Label.Margin = new Thickness(-35, -8, 0, 0);
                IsPrivacidade_Switch.Margin = new Thickness(0, -8, 0, 0);

                PaticiparClube_Label.BackgroundColor = Color.White;
                PaticiparClube_Label.Margin = new Thickness(-110, -8, 0, 0);
                PaticiparClube2_Label.Margin = new Thickness(0, -8, 0, 0);

                IsPaticiparClube_Switch.Margin = new Thickness(0, -8, 0, 0);

                // Sets both password visibility icons to 32 units high on this platform.
                Olho_Senha_Image.HeightRequest = 32;
                Olho_ConfirmarSenha_Image.HeightRequest = 32;
            }
        }
        /// <summary>
        /// Shows the club terms with accept and decline buttons. Accepting turns the club switch
        /// on, declining always turns it off, so the switch can only stay on once the terms are
        /// accepted.
        /// </summary>
        private async void MostrarMensagemTermosClube(string texto)
        {
            if (await DisplayAlert(Storage.NomeDoClubeDaEmpresa, texto, "Li e aceito os termos", "Não aceito"))
            {
                if (!IsPaticiparClube_Switch.IsToggled)
                {
                    IsPaticiparClube_Switch.IsToggled = true;
                }
            }
            else
            {
                IsPaticiparClube_Switch.IsToggled = false;
            }
        }
        #endregion SET_INFORMACOES_CAMPOS

        #region FAZENDO_TALVEZ_NAO_USE_INDEFINIDAMENTE
        /// <summary>
        /// Final error path of sign-up. Only the "Sim" answer goes on; "Não" just closes the
        /// dialog.
        /// </summary>
        private async void CasoTenhaErroNoCadastro_DirecionarParaSite()
        {
            if (await DisplayAlert("Ops!", "NÃO FOI POSSÍVEL REALIZAR O CADASTRO,\nVAMOS TENTAR DE NOVO?\n\nOu entre em contato com nossa equipe pelo email:\ndeveloper@app.example", "Sim", "Não"))
            {
                MensagemIntermediariaAbrirCadastroSite();
            }
        }
        /// <summary>
        /// The notice is awaited so the browser opens only after the user dismisses it; the path is
        /// appended to the store's site address.
        /// </summary>
        private async void MensagemIntermediariaAbrirCadastroSite()
        {
            await DisplayAlert("Atenção", "Estamos direcionando para efetuar o cadastro diretamente pelo nosso site.\n\nFinalizando seu cadastro, volte ao aplicativo realize o login e aproveite suas compras.", "Ok");

            AbrirUrl(StorageEmpresa.SiteUrl + "/User/Cadastro?toPage=0");
        }
        #endregion FAZENDO_TALVEZ_NAO_USE_INDEFINIDAMENTE

        #endregion RECURSOS_ANEXOS

        #region DELETAR_USUARIO
        // >>> MÉTODO PARA DELETAR O USUARIO - EXIBIR MENSAGEM
        private async void OnAlertDeletarClicked()
        {
            // Lists what account deletion removes; DeletarUsuario_Web is called only when
            // CONFIRMAR is pressed.
            if (await DisplayAlert("CONFIRMA A EXCLUSÃO?",
                                     $"EXCLUSÃO DE CONTA E INFORMAÇÕES PESSOAIS\n\nAo clicar em confirmar, seu cadastro no {StorageEmpresa.NomeLoja} será excluído juntamente com suas informações pessoais como pedidos, favoritos, listas de compras, etc.\n\nDados de coleta estatísticos também serão excluídos.\n\nApós a exclusão não será permitido realizar pedidos ou incluir produtos ao carrinho de compras. Para tal, será necessário realizar um novo cadastro e aceitar os termos de uso e política de privacidade.",
                                     "CONFIRMAR", "CANCELAR"))
            {
                DeletarUsuario_Web();
            }
        }
        #endregion DELETAR_USUARIO

        #region VALIDAÇÕES_SENHA
        // >>> EXIBIR TEXTO DO CONTADOR DE CARACTERES DA SENHA (AQUI)
        private void IsIguaisTextInfoSenhaLabel()
        {
            // Only acts once both password entries reach the minimum length; below that the labels
            // keep whatever SetTextInfoSenhaLabel last set.
            if (Senha_Entry.Text.Length > 0 && ConfirmaSenha_Entry.Text.Length > 0 && Senha_Entry.Text.Length >= caracterMinimoSenha && ConfirmaSenha_Entry.Text.Length >= caracterMinimoSenha)
            {
                // Equal passwords turn both titles green. Different ones redraw both counters,
                // which are blue here because both lengths already meet the minimum.
                if (Senha_Entry.Text == ConfirmaSenha_Entry.Text)
                {
                    Senha_Titulo_Label.TextColor = Color.Green;
                    SenhaConfirma_Titulo_Label.TextColor = Color.Green;
                }
                else
                {
                    SetTextInfoSenhaLabel(Senha_Titulo_Label, Senha_Entry, "Senha");
                    SetTextInfoSenhaLabel(SenhaConfirma_Titulo_Label, ConfirmaSenha_Entry, "Confirmar senha");
                }
            }
        }
        #endregion VALIDAÇÕES_SENHA

        #region VALIDAÇÕES_CAMPOS
        /// <summary>
        /// Checks the terms of use first, then the privacy policy, and shows an alert only for the
        /// first one missing. Returns true only when both switches are on.
        /// </summary>
        private bool Valida_TermosUso_PoliticaPrivacidade()
        {
            if (IsTermosUso_Switch.IsToggled)
            {
                if (IsPrivacidade_Switch.IsToggled)
                    return true;

                DisplayAlert("Atenção", "Para continuar, é necessário aceitar a POLÍTICA DE PRIVACIDADE", "Ok");
            }
            else
            {
                DisplayAlert("Atenção", "Para continuar, é necessário aceitar os TERMOS DE USO", "Ok");
            }
            return false;
        }
        /// <summary>
        /// Two-step birth date check. Non-iOS: blank text gives the "em branco" alert and partial
        /// text the "inválido" alert. iOS: the first step always passes, so an empty or fully typed
        /// entry is accepted and anything else, including null text, gives "inválido".
        /// </summary>
        private bool IsDataAniversarioCampo()
        {
            if (IsDataAniversarioCampoVazio())
            {
                if (IsDataAniversarioCampoCompleto())
                    return true;

                DisplayAlert("Atenção", "Campo DATA DE ANIVERSÁRIO inválido.", "Ok");
            }
            else
            {
                DisplayAlert("Atenção", "Campo DATA DE ANIVERSÁRIO em branco.", "Ok");
            }

            return false;
        }
        /// <summary>
        /// Despite its name, this returns true when the entry has non-whitespace text, and always
        /// on iOS.
        /// </summary>
        private bool IsDataAniversarioCampoVazio()
        {
            if (GetIsiOSPlataforma())
            {
                // Return true | Data de nascimento pode não ser informada
                return true;
            }

            return DataNascimento_Entry.Text != null && DataNascimento_Entry.Text.Trim().Length > 0;
        }

        /// <summary>
        /// Validação Data de 8 dígitos
        ///Obs: Se for campos vazios não há comparações
        /// </summary>
        /// <returns></returns>
        private bool IsDataAniversarioCampoCompleto()
        {
            // Completeness means the text length equals the entry's MaxLength; null text is never
            // complete.
            if (DataNascimento_Entry.Text != null)
            {
                if (GetIsiOSPlataforma())
                {
                    //Return true | Campo vazio implica no usuário não querer informar
                    return (DataNascimento_Entry.Text.Length == 0 || DataNascimento_Entry.Text.Length == DataNascimento_Entry.MaxLength);
                }

                return DataNascimento_Entry.Text.Length == DataNascimento_Entry.MaxLength;
            }

            return false;
        }
        /// <summary>
        /// Uses the current culture with no dash replacement, so it accepts exactly what
        /// DateTime.TryParse accepts for the trimmed text.
        /// </summary>
        private bool IsDataValida(string data)
        {
            return DateTime.TryParse(data, out DateTime resultado);
        }
        private bool GetIsiOSPlataforma()
        {
            // Compares against the platform name string Xamarin.Forms reports for iOS.
            return Device.RuntimePlatform == "iOS";
        }

        /// <summary>
        /// Checks required fields in screen order: CPF, name, birth date, mobile phone, email,
        /// password and confirmation. Only the first failing field produces an alert and gets
        /// focus. The landline is not required here.
        /// </summary>
        private bool IsValidateControlsEmpty()
        {
            // >>> CONTROLES DO CLIENTE
            if (Cpf_Entry.Text.Trim() != string.Empty)
            {
                if (NomeCompleto_Entry.Text.Trim() != string.Empty)
                {
                    // >>> VALIDAÇÃO ABAIXO NO MÉTHODO IsDataAniversarioCampo()
                    if (IsDataAniversarioCampo())
                    {
                        if (TelCelular_Entry.Text.Trim() != string.Empty)
                        {
                            if (Email_Entry.Text.Trim() != string.Empty)
                            {
                                if (Senha_Entry.Text.Trim() != string.Empty)
                                {
                                    if (ConfirmaSenha_Entry.Text.Trim() != string.Empty)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        DisplayAlert("Atenção", "Campo CONFIRMA SENHA em branco.", "Ok");
                                        ConfirmaSenha_Entry.Focus();
                                    }
                                }
                                else
                                {
                                    DisplayAlert("Atenção", "Campo SENHA em branco.", "Ok");
                                    Senha_Entry.Focus();
                                }
                            }
                            else
                            {
                                DisplayAlert("Atenção", "Campo EMAIL em branco.", "Ok");
                                Email_Entry.Focus();
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Campo TELEFONE CELULAR em branco.", "Ok");
                            TelCelular_Entry.Focus();
                        }
                    }
                    else
                    {
                        // No alert in this branch, because IsDataAniversarioCampo has already
                        // shown one.
                        DataNascimento_Entry.Focus();
                    }
                }
                else
                {
                    DisplayAlert("Atenção", "Campo NOME COMPLETO em branco.", "Ok");
                    NomeCompleto_Entry.Focus();
                }
            }
            else
            {
                DisplayAlert("Atenção", "Campo CPF em branco.", "Ok");
                Cpf_Entry.Focus();
            }

            return false;
        }
        /// <summary>
        /// The CPF counts as complete only when the trimmed text fills the entry's MaxLength, so a
        /// partly typed masked number is rejected.
        /// </summary>
        private bool IsCpfCampoCompleted()
        {
            if (Cpf_Entry.Text.Trim().Length == Cpf_Entry.MaxLength)
            {
                return true;
            }
            else
            {
                DisplayAlert("Atenção", "Campo CPF falta números.", "Ok");
                Cpf_Entry.Focus();
            }
            return false;
        }
        /// <summary>
        /// On iOS a missing or partly typed birth date is skipped as "not informed", and only a
        /// fully typed one goes through full validation. Other platforms always validate.
        /// </summary>
        private bool ValidaDateNascimento()
        {
            if (GetIsiOSPlataforma())
            {
                //Return true, vazio implica que o usuário não quer informar
                if (DataNascimento_Entry.Text == null || DataNascimento_Entry.Text.Trim().Length != DataNascimento_Entry.MaxLength)
                {
                    return true;
                }
                else
                {
                    // Validação com data tem que informar a data de aniversário
                    return ValidacaoNormalObrigatoriaDataNascimento();
                }
            }

            return ValidacaoNormalObrigatoriaDataNascimento();
        }
        /// <summary>
        /// Checks in order that the date parses, then the minimum age, then the maximum age; each
        /// failure has its own alert and no focus change.
        /// </summary>
        private bool ValidacaoNormalObrigatoriaDataNascimento()
        {
            if (IsDataValida(DataNascimento_Entry.Text.Trim()))
            {
                if (ValidaDateNascimentoIdadeMinima())
                {
                    if (ValidaDateNascimentoIdadeMaxima())
                    {
                        return true;
                    }

                    DisplayAlert("Data de aniversário inválida", $"Sua idade passou dos {idadeMaxima} anos", "Ok");
                }
                else
                {
                    DisplayAlert("Data de aniversário inválida", $"Sua idade deve ser maior ou igual que {idadeMinima} anos", "Ok");
                }
            }
            else
            {
                DisplayAlert("Atenção", $"Data de aniversário inválida", "Ok");
            }

            return false;
        }
        /// <summary>
        /// Passes from the day the person turns idadeMinima: birth date plus idadeMinima years must
        /// be on or before today. A day short of that birthday fails.
        /// </summary>
        private bool ValidaDateNascimentoIdadeMinima()
        {
            // AddYears maps 29 February to 28 February in non-leap years, so such birthdays reach
            // the age one day early.
            return GetData(DataNascimento_Entry.Text.Trim()).Date.AddYears(idadeMinima) <= DateTime.Now.Date;
        }
        /// <summary>
        /// Passes up to and including the day the person turns idadeMaxima; from the next day on,
        /// birth date plus idadeMaxima years is before today and the check fails.
        /// </summary>
        private bool ValidaDateNascimentoIdadeMaxima()
        {
            return GetData(DataNascimento_Entry.Text.Trim()).Date.AddYears(idadeMaxima) >= DateTime.Now.Date;
        }
        /// <summary>
        /// The mobile number must fill the entry's MaxLength after trimming.
        /// </summary>
        private bool IsValidateTelefoneCelular()
        {
            if (TelCelular_Entry.Text.Trim().Length == TelCelular_Entry.MaxLength)
            {
                return true;
            }
            else
            {
                DisplayAlert("Atenção", "Campo TELEFONE CELULAR falta números.", "Ok");
                TelCelular_Entry.Focus();
            }
            return false;
        }
        /// <summary>
        /// The landline is optional: empty text passes, and any text must fill the entry's
        /// MaxLength.
        /// </summary>
        private bool IsValidateTelefonefixo()
        {
            if (TelFixo_Entry.Text.Trim().Length > 0)
            {
                if (TelFixo_Entry.Text.Trim().Length == TelFixo_Entry.MaxLength)
                {
                    return true;
                }
                else
                {
                    DisplayAlert("Atenção", "Campo TELEFONE FIXO falta números.", "Ok");
                    TelFixo_Entry.Focus();
                }
            }
            else
            {
                return true;
            }
            return false;
        }
        private bool IsValidateSenhaCount()
        {
            // Spaces at either end are not counted.
            return (Senha_Entry.Text.Trim().Length >= caracterMinimoSenha);
        }
        /// <summary>
        /// Both sides are trimmed before comparing, so "abc " and "abc" count as equal.
        /// </summary>
        private bool IsValidateSenhaEquals()
        {
            if (Senha_Entry.Text.Trim() == ConfirmaSenha_Entry.Text.Trim())
            {
                return true;
            }
            else
            {
                DisplayAlert("Atenção", "Senha de confirmação diferente.", "Ok");
                ConfirmaSenha_Entry.Focus();
            }
            return false;
        }
        #endregion VALIDAÇÕES_CAMPOS

        #region CARREGAR_CARREGANDO
        /// <summary>
        /// Shows or hides the loading overlay and starts or stops its spinner together, so the two
        /// never disagree.
        /// </summary>
        private void DialogoCarregando(bool status)
        {
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }
        #endregion CARREGAR_CARREGANDO

        #region OPEN_URL_BROWSER
        /// <summary>
        /// Async void, so callers continue at once; a launcher exception becomes a retry-later
        /// alert.
        /// </summary>
        private async void AbrirUrl(string url)
        {
            try
            {
                await Xamarin.Essentials.Launcher.OpenAsync(url);

            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível abrir a página neste momento.\n\nTente novamente mais tarde.", "OK");
            }
        }
        #endregion OPEN_URL_BROWSER

        #region ARMAZENAMENTO_LOCAL
        /// <summary>
        /// Saves the form locally under the id returned for the user. GetDCUsuario still reads the
        /// previous UserID, which is overwritten right after, and its null birth date becomes
        /// DataDefault through GetDataOuVazio.
        /// </summary>
        private void SaverUsuario_ArmazenamentoLocal(int id)
        {
            try
            {
                DCPessoa c = GetDCUsuario();
                StorageUsuario.UserID = id.ToString();
                StorageUsuario.Cpf = c.CPF;
                StorageUsuario.NomeCompleto = c.Nome;
                StorageUsuario.DataNascimento = GetDataOuVazio(c.DataNascimento);
                StorageUsuario.TelefoneCelular = c.TelCelular;
                StorageUsuario.TelefoneFixo = c.TelFixo;
                StorageUsuario.Login = c.Email;
                StorageUsuario.Senha = c.Senha;

                // >>> Altera por ultimo porque ele ajusta os preços e atualiza o usuario web novamente
                Storage.IsUsuarioParticipaClube = IsPaticiparClube_Switch.IsToggled;
                // Saved after the club flag, which the existing note requires to go last among the
                // fields that affect prices.
                StorageUsuario.IsReceberEmails = IsReceberEmail_Switch.IsToggled;
            }
            catch (Exception)
            {
                // Any exception, such as a date parse failure, lands here; fields stored before
                // the failure stay stored.
                DisplayAlert("Atenção", "Não foi possível salvar os dados no amazenamento interno.", "Ok");
            }
        }

        /// <summary>
        /// Mirror of the save step. The club switch is not restored here, and the password fills
        /// both entries so the match check passes unchanged.
        /// </summary>
        private void RecuperarUsuarioParaCamposDaPagina_ArmazenamentoLocal()
        {
            Cpf_Entry.Text = StorageUsuario.Cpf;
            NomeCompleto_Entry.Text = StorageUsuario.NomeCompleto;
            TelCelular_Entry.Text = StorageUsuario.TelefoneCelular;
            TelFixo_Entry.Text = StorageUsuario.TelefoneFixo;
            DataNascimento_Entry.Text = GetDataManagerStorageSaved();
            Email_Entry.Text = StorageUsuario.Login;
            Senha_Entry.Text = StorageUsuario.Senha;
            ConfirmaSenha_Entry.Text = StorageUsuario.Senha;
            IsReceberEmail_Switch.IsToggled = StorageUsuario.IsReceberEmails;

            // Colors the loading spinner with the stylesheet's default background color.
            Load_ActivityIndicator.Color = Stylesheet.DefaultBackgroundColor;
        }
        #endregion ARMAZENAMENTO_LOCAL

        #region GERENCIA_LAYOUT_PAGES
        /// <summary>
        /// Shows the club section and its upper-cased club name only when the company club is
        /// active; it is never hidden here.
        /// </summary>
        private void GerenciaOpcaoClubeDeVantagens()
        {
            if (Storage.IsClubeDaEmpresaAtivo)
            {
                Clube_StackLayout.IsVisible = true;
                PaticiparClube2_Label.Text = Storage.NomeDoClubeDaEmpresa.ToUpper();
            }
        }
        /// <summary>
        /// Each call adds another toolbar item, so it must run once per page; here only the update
        /// path calls it.
        /// </summary>
        private void CriarItemBarExcluir()
        {
            // >>> ADICINAR DELETAR USUARIO
            ToolbarItem toolbarItem = new ToolbarItem
            {
                Text = "Excluir conta",
                IconImageSource = "Delete_Icon_16x.png",
                Order = ToolbarItemOrder.Primary,
            };

            toolbarItem.Clicked += Excluir_MinhaConta_ToolbarItem_Clicked;
            ToolbarItems.Add(toolbarItem);
        }
        /// <summary>
        /// New-account mode when no user is stored, or when the user has just come from login; in
        /// both cases the CPF existence check is enabled and the login flag is cleared so it
        /// applies only once.
        /// </summary>
        private void GerenciarCadastrarOuAtualizar()
        {
            if (StorageUsuario.UserID == "")
            {
                IsLiberarValidacaoCpfExistente = true;
                Login_Page.IsLogin = false;
                Cpf_Entry.Focus();
            }
            else
            {
                if (Login_Page.IsLogin)
                {
                    IsLiberarValidacaoCpfExistente = true;
                    Login_Page.IsLogin = false;
                    Cpf_Entry.Focus();
                }
                else
                {
                    // >>> CARREGAR DADOS DA PESSOA
                    IsLiberarValidacaoCpfExistente = false;
                    RecuperarUsuarioParaCamposDaPagina_ArmazenamentoLocal();
                    CriarItemBarExcluir(); // Gera item para Excluir
                    Salvar_Button.Text = "Atualizar";
                    Title = "Meus dados";

                    // >>> OCULTAR LAYOUT DE ACEITES DE TERMOS DE USO E POLÍTICA DE PRIVACIDADE
                    TermosUso_Privacidade_Switchs_StackLayout.IsVisible = false;

                    // >>> PEGA O CARRINHO E AJUSTA A PAGINA PARA ATUALIZAR O USUARIO
                    // >>> AJUSTA O USUARIO WEB NO CARREGAMENTO DA PAGINA
                    RecuperarUsuario_Web();
                }
            }
        }
        /// <summary>
        /// Inverts the given membership status into the ControleIsParticipaClubeLiberado flag.
        /// </summary>
        private void GerenciaControleLiberado(bool statusIsParticipaClube)
        {
            // >>> Caso o usuário interaja clicando
            ControleIsParticipaClubeLiberado = !statusIsParticipaClube;
        }
        /// <summary>
        /// Only the landline entry loses focus here.
        /// </summary>
        private void HideKeyborad()
        {
            /*
            Datanacimento >>> Protege contra corrupção pois se o usuário interagir, isso irá ocorrer
            Apenas as paginas de cadastro e editar usuario LIBERA O FOCO NESSES CONTROLES QUE OCULTA O TECLADO.
            NÃO POSSO CHAMA-LO EM OUTRA PÁGINA...
            OU, EU CHAMO EM UM MÉTODO ISOLADO SOMENTE PARA ESSAS PAGINAS
            */
            TelFixo_Entry.Unfocus();
        }
        private void BackHomePage()
        {
            // The button text set in GerenciarCadastrarOuAtualizar marks the mode: update pops
            // back to the previous page, a new account goes on to the address page.
            if (Salvar_Button.Text == "Atualizar")
            {
                Navigation.PopAsync();
            }
            else // >>> SE O USUÁRIO FOR NOVO
            {
                // The welcome alert is not awaited, so the address page is pushed while it is
                // still on screen.
                DisplayAlert($"Bem-vindo ao {StorageEmpresa.NomeLoja}!", "Seu cadastro foi realizado com sucesso.\n\nAgora só falta o seu endereço.", "Ok");

                Navigation.PushAsync(new CadastroEndereco_Page(_novoCadastro: true));
            }
        }
        #endregion GERENCIA_LAYOUT_PAGES
    }
}
