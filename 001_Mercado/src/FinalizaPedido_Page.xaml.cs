/*
 * Drives the order-checkout screen: it checks and saves the customer's personal data, loads the
 * pay-on-delivery list and the online payment option, validates a discount coupon, charges a card
 * online and then sends the order, and opens the address pages. Every server call follows one
 * pattern: a new thread hands the work back to the main thread, a BaseServer WebClient starts an
 * asynchronous request, and a completion handler returns to the main thread, reads the JSON and
 * either updates controls or shows an alert. The two payment-mode buttons clear each other's
 * selection, and the coupon is kept only after the server accepts it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Plugin.Connectivity;
using Plugin.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinalizaPedido_Page : ContentPage
    {
        #region Public Static Variables
        /// <summary>
        /// Read here as the store-pickup flag: it is sent with the payment-method query and the
        /// coupon request, and it picks wording and minimum values in the coupon messages.
        /// </summary>
        public static bool isRetiradaLojaFromFinalizaPedido { get; set; }
        public static bool isCadastrarFromFinalizaPedido { get; set; }
        /// <summary>
        /// Set to true once an address page has been pushed from this screen.
        /// </summary>
        public static bool isFinalizaPedido_Page { get; set; }
        public static bool IsLimeteDistanciaEntrega { get; set; }
        public static bool IsEnderecoPorDistaciaPermitido { get; set; }
        #endregion

        #region Variáveis
        /// <summary>
        /// Reused by the user and payment-method requests; the online payment and coupon calls
        /// replace it with a new BaseServer before posting.
        /// </summary>
        private BaseServer http;
        private EnderecoViewModel enderecoViewModel;
        private FinalizaPedidoModel finalizaPedidoModel;
        private GerenciaAbas abas;

        /// <summary>
        /// The two selections below are reset together by the payment-mode buttons, so at most one
        /// of them is set after either button is used.
        /// </summary>
        private EntidadeFormaPagamento pagamentoSelecionadoNoLocal;
        private EntidadeFormaPagamentoOnline pagamentoOnlineSelecionado;
        /// <summary>
        /// First entry of the server's online payment list; choosing online payment copies it into
        /// pagamentoOnlineSelecionado.
        /// </summary>
        private EntidadeFormaPagamentoOnline pagamentoOnlineDisponivel;
        /// <summary>
        /// Holds a coupon only after the server returns StatusVoucher.ok, and is cleared again when
        /// the coupon text is emptied or a new check starts.
        /// </summary>
        private EntidadeVoucherPessoa voucherPessoa;
        private EntidadeTaxaEntrega entidadeTaxaEntrega;
        private EntidadeEndereco enderecoSelecionado;
        private EntidadeHorarioEntrega horarioSelecionado;
        private DateTime dataHoraRetirada;
        private EntidadeHorarioCalculado dataHorarioCalculadoRetirada;
        /// <summary>
        /// Card data saved to storage after the operator approves an online payment.
        /// </summary>
        private EntidadeDadosCartaoCredito dadosCartao;

        // Células tocadas nas listas e o Label achado nelas por FindByName
        private ViewCell FormaPagamento_viewCell, Horario_viewCell, Endereco_viewCell;
        /// <summary>
        /// Label inside the highlighted payment cell, kept so the next tap can restore its plain
        /// style.
        /// </summary>
        private Label NomePagamento, NomeHorario, NomeEndereco, NomeBairro;

        private short? IdMensagemCasoFalteItemPedido;
        private int CodigoPedidoRealizado;
        /// <summary>
        /// Minimum order value for the chosen address, shown in the minimum-not-reached message.
        /// </summary>
        private decimal ValorMinimiCompraEnderecoSelecionado;
        private bool IsValorMinimoCompraAtingido;
        #endregion

        #region Validação Controles
        /// <summary>
        /// The landline is optional: empty text passes, otherwise the text must fill the Entry's
        /// MaxLength, which the mask reaches only when every digit is typed.
        /// </summary>
        private bool IsValidateTelefonefixo()
        {
            // Trim first, so text made only of spaces counts as empty and passes.
            if (TelFixo_Entry.Text.Trim().Length > 0)
            {
                if (TelFixo_Entry.Text.Trim().Length == TelFixo_Entry.MaxLength) return true;
                else
                {
                    // DisplayAlert is not awaited, so the method returns false while the alert is
                    // still open.
                    DisplayAlert("Atenção", "Campo TELEFONE FIXO falta números.", "Ok");
                    TelFixo_Entry.Focus();
                }
            }
            else return true;

            return false;
        }
        /// <summary>
        /// Checks run in a fixed order: CPF present, CPF complete, name present, name with a space,
        /// mobile present, mobile complete, then the landline. The first failure alerts, focuses
        /// that field and returns false, so only one message shows at a time.
        /// </summary>
        private bool IsValidateControlsEmpty()
        {
            if (Cpf_Entry.Text.Trim() != string.Empty)
            {
                if (Cpf_Entry.Text.Trim().Length == Cpf_Entry.MaxLength)
                {
                    if (NomeCompleto_Entry.Text.Trim() != string.Empty)
                    {
                        // A single word such as "Maria" fails here; "Maria Souza" passes because
                        // the trimmed text contains a space.
                        if (NomeCompleto_Entry.Text.Trim().Contains(" "))
                        {
                            if (TelCelular_Entry.Text.Trim() != string.Empty)
                            {
                                // Length is compared with MaxLength, so a number with a missing
                                // digit is shorter than the full mask and is rejected.
                                if (TelCelular_Entry.Text.Trim().Length == TelCelular_Entry.MaxLength)
                                {
                                    // Only this path returns true, when the landline check also
                                    // passes.
                                    if (IsValidateTelefonefixo()) return true;
                                }
                                else
                                {
                                    DisplayAlert("Atenção", "Campo TELEFONE CELULAR falta números.", "Ok");
                                    TelCelular_Entry.Focus();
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
                            DisplayAlert("Atenção", "Digite seu NOME COMPLETO.", "Ok");
                            NomeCompleto_Entry.Focus();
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
                    DisplayAlert("Atenção", "Campo CPF falta números.", "Ok");
                    Cpf_Entry.Focus();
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
        /// Saves what the user typed: CPF and both phones go through RemoveMask before storage,
        /// while e-mail and name are stored as typed.
        /// </summary>
        private void SavarUsuario_ArmazenamentoLocal()
        {
            StorageUsuario.Login = Email_Entry.Text;
            StorageUsuario.Cpf = Cliente.RemoveMask(Cpf_Entry.Text);
            StorageUsuario.NomeCompleto = NomeCompleto_Entry.Text;
            StorageUsuario.TelefoneCelular = Cliente.RemoveMask(TelCelular_Entry.Text);
            StorageUsuario.TelefoneFixo = Cliente.RemoveMask(TelFixo_Entry.Text);
        }

        /// <summary>
        /// Fills the personal-data tab from storage; the fields' TextChanged handlers apply the sign-up masks.
        /// </summary>
        private void SetValuesUsuario()
        {
            // The ?? keeps every Entry at a non-null string, which the Trim calls in the checks
            // rely on.
            Email_Entry.Text = StorageUsuario.Login ?? string.Empty;
            Cpf_Entry.Text = StorageUsuario.Cpf ?? string.Empty;
            NomeCompleto_Entry.Text = StorageUsuario.NomeCompleto ?? string.Empty;
            TelCelular_Entry.Text = StorageUsuario.TelefoneCelular ?? string.Empty;
            TelFixo_Entry.Text = StorageUsuario.TelefoneFixo ?? string.Empty;
        }

        /// <summary>
        /// Loads the customer record by the stored user ID; the thread only hands the work back to
        /// the main thread, where the POST is started. An exception while starting the request is
        /// caught without a message.
        /// </summary>
        private void RecuperarUsuario_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string url = http.GetUrl(Cliente.UrlGetPessoa);
                            // The ID is posted under the key codPessoa and serialized as an int.
                            string json_Entrada = JsonManager.PostSerialize("codPessoa", StorageUsuario.UserID, typeof(int));

                            http.CreateWebClientPOST();
                            http.proxy.UploadStringAsync(new Uri(url), "POST", json_Entrada);
                            http.proxy.UploadStringCompleted += RespostaWeb_RecuperarUsuario;
                        }
                        catch (Exception)
                        {

                        }
                    });
                })
                { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Reads the "result" object; a non-null person is written to storage, server ID included,
        /// and the fields are refilled from storage so the masks apply.
        /// </summary>
        private void RespostaWeb_RecuperarUsuario(object sender, UploadStringCompletedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    EntidadePessoa result = JsonManager.DeserializeObject<EntidadePessoa>(e.Result, "result") as EntidadePessoa;
                    if (result != null)
                    {
                        SavarUsuario_ArmazenamentoLocal(result);
                        SetValuesUsuario();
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
            });
        }

        /// <summary>
        /// Sends the page's data merged with stored values that the page does not edit, then saves
        /// the typed fields locally only after the server accepts the update.
        /// </summary>
        private void AtualizarUsuario_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // int.Parse throws on a non-numeric stored ID; the catch below turns that into the
                // failure alert.
                try
                {
                    // The fields this page does not show go as they are stored, so the update keeps them.
                    DCPessoa dcPessoa = new DCPessoa()
                    {
                        Id = (StorageUsuario.UserID == "" ? 0 : int.Parse(StorageUsuario.UserID)),
                        CPF = Cliente.RemoveMask(Cpf_Entry.Text),
                        Nome = NomeCompleto_Entry.Text.Trim(),
                        DataNascimento = StorageUsuario.GetDataManagerDefaultNull(),
                        TelCelular = Cliente.RemoveMask(TelCelular_Entry.Text),
                        TelFixo = Cliente.RemoveMask(TelFixo_Entry.Text),
                        Email = Email_Entry.Text,
                        Senha = StorageUsuario.Senha,
                        IsParticiparClube = Storage.IsUsuarioParticipaClube,
                        IsReceberPublicidade = StorageUsuario.IsReceberEmails,
                        IdEmpresa = StorageEmpresa.IdEmpresa,
                        Dispositivo = GetTipoDispositivo(),
                    };
                    // Offline, no request is made and only the connection alert shows.
                    string url = http.GetUrl(Cliente.UrlCadastrarAtualizar);
                    string json_Entrada = JsonManager.PostSerialize("dcPessoa", dcPessoa, typeof(DCPessoa));

                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(url), "POST", json_Entrada);
                    http.proxy.UploadStringCompleted += RespostaWeb_AtualizarUsuario;
                }
                catch (Exception)
                {
                    DisplayAlert("Atenção", "Não foi possível atualizar o usuário.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void RespostaWeb_AtualizarUsuario(object sender, UploadStringCompletedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // As on the sign-up page, -1 and above is success.
                    int codPessoa = (int)JsonManager.DeserializeObject<int>(e.Result, "result");
                    // For example, a result of 15 or -1 saves the fields locally, while -2 shows
                    // the failure alert and leaves storage unchanged.
                    if (codPessoa >= -1)
                    {
                        SavarUsuario_ArmazenamentoLocal();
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
            });
        }

        private void SavarUsuario_ArmazenamentoLocal(EntidadePessoa pessoa)
        {
            StorageUsuario.UserID = pessoa.Id.ToString();
            StorageUsuario.Login = pessoa.Email;
            StorageUsuario.Cpf = pessoa.CPF;
            StorageUsuario.NomeCompleto = pessoa.Nome;
            StorageUsuario.TelefoneCelular = pessoa.TelCelular;
            StorageUsuario.TelefoneFixo = pessoa.TelFixo;
        }
        #endregion
        #region Forma de pagameto
        /// <summary>
        /// Shows the amount to pay for the tapped method; for cash it also opens the dialog and
        /// focuses the amount entry.
        /// </summary>
        private void FormaPagamento_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            pagamentoSelecionadoNoLocal = e.Item as EntidadeFormaPagamento;

            if (pagamentoSelecionadoNoLocal != null)
            {
                // The total includes the fee, less the coupon. "N" gives two decimals with the
                // culture's separators, so 1234.5 shows as "1.234,50" under pt-BR.
                Total_Dialog_label.Text = "R$ " + GetValorPagar().ToString("N");

                // Matches the method by its exact display name, so only a method named "Dinheiro"
                // opens the cash dialog.
                if (pagamentoSelecionadoNoLocal.NomeFormaPagamento == "Dinheiro")
                {
                    Dialog_infoProduto.IsVisible = true;
                    ValorPagar_Entry.Focus();
                }
            }
        }
        #endregion
        #region Código Verifica Voucher
        private void VerificaCodigoVoucher_ButtonClicked(object sender, EventArgs e)
        {
            VerificaCodigoVoucher();
        }
        private void Cupom_Voucher_Entry_Completed(object sender, EventArgs e)
        {
            VerificaCodigoVoucher();
        }

        /// <summary>
        /// On iOS the payment list is hidden while the coupon field has focus and shown again on
        /// unfocus.
        /// </summary>
        private void Cupom_Voucher_Entry_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                SelecioneFormaPagamento_Label.IsVisible = false;
                FormaPagamento_ListView.IsVisible = false;
            }
        }

        private void Cupom_Voucher_Entry_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                SelecioneFormaPagamento_Label.IsVisible = true;
                FormaPagamento_ListView.IsVisible = true;
            }
        }

        private void Cupom_Voucher_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the coupon text removes the coupon and hides the last validation result.
            if (Cupom_Voucher_Entry != null && Cupom_Voucher_Entry.Text.Length == 0)
            {
                voucherPessoa = null;
                Resultado_VerificaCodigoCupom_Grid.IsVisible = false;
            }
        }
        #endregion
        /// <summary>
        /// Keeps the stored order setting and the page model in step with the switch.
        /// </summary>
        private void IsCpfNota_Switch_Toggled(object sender, ToggledEventArgs e)
        {
            StoragePedido.IsCpfNota = e.Value;
            finalizaPedidoModel.isCpfNota = e.Value;
        }

        #region Lidando com eventos do Pagamento Online

        /// <summary>
        /// Este evento é diferente porque botão tem a função de fazer pagamento na entrega ou online. Então caso o cliente selecione o botão da entrega, o botão do on line torna-se um
        /// segundo e tem que tbm disparar o evento de abrir os pagamentos online.
        /// </summary>
        private void Online_Pagamento_ButtonClicked(object sender, EventArgs e)
        {
            Online_BotaoPagamento_TapGestureRecognizer_Tapped(null, null);
        }

        /// <summary>
        /// Este evento é diferente porque botão tem a função de fazer pagamento na entrega ou online. Então caso o cliente selecione o botão online, o botão na entrega torna-se um
        /// segundo e tem que tbm disparar o evento de pagamento na entrega.
        /// </summary>
        private void NaEntrega_Pagamento_ButtonClicked(object sender, EventArgs e)
        {
            NaEntrega_BotaoPagamento_TapGestureRecognizer_Tapped(null, null);
        }

        /// <summary>
        /// Choosing online drops any delivery payment and adopts the server's online option, then
        /// styles this button as active and the other as inactive.
        /// </summary>
        private void Online_BotaoPagamento_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            pagamentoSelecionadoNoLocal = null;
            pagamentoOnlineSelecionado = null;
            // Null when no online option was loaded, in which case IsPagamentoOnlineSelecionado
            // stays false.
            pagamentoOnlineSelecionado = pagamentoOnlineDisponivel;

            NaEntrega_Pagamento_Button.BackgroundColor = Color.LightGray;
            NaEntrega_Pagamento_Button.TextColor = Color.Black;
            NaEntrega_Pagamento_Button.FontAttributes = FontAttributes.None;

            Online_Pagamento_Button.BackgroundColor = Stylesheet.DefaultBackgroundColor2;
            Online_Pagamento_Button.TextColor = Color.White;
            Online_Pagamento_Button.FontAttributes = FontAttributes.Bold;

            NaEntrega_Pagamento_Grid.IsVisible = false;
            Online_Pagamento_Grid.IsVisible = true;
            // Both payment buttons hide the choice panel, so it only shows until the first choice.
            TiposPagamentos_Painel_Grid.IsVisible = false;
        }

        private void NaEntrega_BotaoPagamento_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Rebinding the list drops the highlighted cell before both selections are cleared.
            RecarregarFormaPagamentoNaEntrega_ControleListView();
            pagamentoSelecionadoNoLocal = null;
            pagamentoOnlineSelecionado = null;

            NaEntrega_Pagamento_Button.BackgroundColor = Stylesheet.DefaultBackgroundColor2;
            NaEntrega_Pagamento_Button.TextColor = Color.White;
            NaEntrega_Pagamento_Button.FontAttributes = FontAttributes.Bold;

            Online_Pagamento_Button.BackgroundColor = Color.LightGray;
            Online_Pagamento_Button.TextColor = Color.Black;
            Online_Pagamento_Button.FontAttributes = FontAttributes.None;

            NaEntrega_Pagamento_Grid.IsVisible = true;
            Online_Pagamento_Grid.IsVisible = false;
            TiposPagamentos_Painel_Grid.IsVisible = false;
        }

        /// <summary>
        /// Posts the encrypted card data to the support service under the key "dados". The progress
        /// dialog opens first; offline, nothing happens and no message shows.
        /// </summary>
        private void EfetuaPagamentoOnline_Web(string jsonObjetoDadosCartaoCriptografado)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                var t = new Thread(() =>
                {
                    // Esta classe Device - torna disponível, para este metodo a thread principal, assim a thread atual pode alterar os componentes de tela sem problema, assim evitando a classe UIView e outros
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Abaixo o código que precisa ser executado na thread principal
                        try
                        {
                            string nomeMetodo = "setPagamento";
                            string postData = JsonManager.PostSerialize("dados", jsonObjetoDadosCartaoCriptografado, typeof(string));

                            http = new BaseServer();
                            http.InicializaPOST_ApoioService(nomeMetodo, postData, RespostaWeb_EfetuarPagamentoOnline);
                        }
                        catch (Exception e)
                        {
                            // Only failures while starting the call close the progress dialog
                            // here; on success it stays open until the response arrives.
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível efetuar o pagamento online.\n\nVerifique o seu cartão e tente novamente.", "Ok");
                        }
                    });
                });

                t.Start();
            }
        }

        /// <summary>
        /// Reads "SetPagamentoResult" rather than "result". Approval sends the order and saves the
        /// card; a refusal, a null result or an exception closes the progress dialog and alerts.
        /// </summary>
        private void RespostaWeb_EfetuarPagamentoOnline(object sender, UploadStringCompletedEventArgs e)
        {
            var t = new Thread(() =>
            {
                // Esta classe Device - torna disponível, para este metodo a thread principal, assim a thread atual pode alterar os componentes de tela sem problema, assim evitando a classe UIView e outros
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Abaixo o código que precisa ser executado na thread principal
                    try
                    {
                        var entidadeRetornoOperadoraCartao = JsonManager.DeserializeObject<EntidadeRetornoOperadoraCartao>(e.Result, "SetPagamentoResult") as EntidadeRetornoOperadoraCartao;

                        if (entidadeRetornoOperadoraCartao != null)
                        {
                            if (entidadeRetornoOperadoraCartao.IsAprovado)
                            {
                                // Code - Cria o pedido se foi aprovado o pagamento da operdadora, neste método tem setado a recuperar o IdPedidoOnline e IdPedidoOperadora
                                EnviarPedido_Web();
                                // Salvar cartão utilizado
                                GerenciarSalvaDadosCartaoStorage(dadosCartao);
                            }
                            else
                            {
                                DialogProgress(false);
                                DisplayAlert("Atenção", "Pagamento não aprovado.\n\nVerifique o seu cartão e tente novamente.", "Ok");
                            }
                        }
                        else
                        {
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível efetuar o pagamento online.\n\nVerifique o seu cartão e tente novamente.", "Ok");
                        }
                    }
                    catch (Exception xc)
                    {
                        DialogProgress(false);
                        DisplayAlert("Atenção", "Não foi possível efetuar o pagamento online.\n\nVerifique o seu cartão e tente novamente.", "Ok");
                    }
                });
            });

            t.Start();
        }

        /// <summary>
        /// Fetches the company's online payment options by GET; the connectivity check runs on the
        /// main thread and, when offline, nothing is requested or shown.
        /// </summary>
        private void RecuperarFormasPagamentoOnline_Web()
        {
            var t = new Thread(() =>
            {
                // Esta classe Device - torna disponível, para este metodo a thread principal, assim a thread atual pode alterar os componentes de tela sem problema, assim evitando a classe UIView e outros
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Abaixo o código que precisa ser executado na thread principal
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        try
                        {
                            string nomeMetodo = "Pedidos.svc/getFormasPagamentoOnline?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString();

                            // Give the WebClient an event to execute when the data transfer is completed
                            string uri = http.GetUrl(nomeMetodo);

                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(uri));
                            http.proxy.DownloadStringCompleted += RespostaWeb_RecuperarFormasPagamentoOnline;
                        }
                        catch (Exception e)
                        {
                            MensagemAlertaFormasPagamentoOnline();
                        }
                    }
                });
            })
            { IsBackground = true };

            t.Start();
        }

        /// <summary>
        /// With one or more entries, the buttons and choice panel appear and the first entry
        /// becomes the online option, whose messages and card-brand images are shown in the summary
        /// and payment panels. An empty list changes nothing; a null result or an exception alerts.
        /// </summary>
        private void RespostaWeb_RecuperarFormasPagamentoOnline(object sender, DownloadStringCompletedEventArgs e)
        {
            var t = new Thread(() =>
            {
                // Esta classe Device - torna disponível, para este metodo a thread principal, assim a thread atual pode alterar os componentes de tela sem problema, assim evitando a classe UIView e outros
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Abaixo o código que precisa ser executado na thread principal
                    // Deserialização do json que foi recebido
                    try
                    {
                        var formasPagamentoOnlineEncontradas = JsonManager.DeserializeObject<List<EntidadeFormaPagamentoOnline>>(e.Result, "result") as List<EntidadeFormaPagamentoOnline>;

                        if (formasPagamentoOnlineEncontradas != null)
                        {
                            if (formasPagamentoOnlineEncontradas.Count == 1)
                            {
                                FormasPagamento_Tipo_Botoes_Grid.IsVisible = true;
                                TiposPagamentos_Painel_Grid.IsVisible = true;

                                pagamentoOnlineDisponivel = formasPagamentoOnlineEncontradas[0];

                                SetMensagensPagamentoOnline(pagamentoOnlineDisponivel.Mensagens);
                                SetImagensBandeiraCartaoAceito(Painel_BanderaCartao_Resumo_StackLayout, ImageBanderaCartao_Resumo_ScrollView_StackLayout, pagamentoOnlineDisponivel.formasPagamento);
                                SetImagensBandeiraCartaoAceito(Painel_BanderaCartao_Pagamento_StackLayout, ImageBanderaCartao_Pagamento_ScrollView_StackLayout, pagamentoOnlineDisponivel.formasPagamento);
                            }
                            else if (formasPagamentoOnlineEncontradas.Count >= 2)
                            {
                                FormasPagamento_Tipo_Botoes_Grid.IsVisible = true;
                                TiposPagamentos_Painel_Grid.IsVisible = true;

                                pagamentoOnlineDisponivel = formasPagamentoOnlineEncontradas[0];

                                SetMensagensPagamentoOnline(pagamentoOnlineDisponivel.Mensagens);
                                SetImagensBandeiraCartaoAceito(Painel_BanderaCartao_Resumo_StackLayout, ImageBanderaCartao_Resumo_ScrollView_StackLayout, pagamentoOnlineDisponivel.formasPagamento);
                                SetImagensBandeiraCartaoAceito(Painel_BanderaCartao_Pagamento_StackLayout, ImageBanderaCartao_Pagamento_ScrollView_StackLayout, pagamentoOnlineDisponivel.formasPagamento);
                            }
                        }
                        else
                        {
                            MensagemAlertaFormasPagamentoOnline();
                        }
                    }
                    catch (Exception xc)
                    {
                        MensagemAlertaFormasPagamentoOnline();
                    }
                });
            })
            { IsBackground = true };

            t.Start();
        }
        #endregion

        #region Forma de Pagamento
        /// <summary>
        /// Loads the pay-on-delivery methods for company, customer and pickup flag.
        /// </summary>
        private void RecuperarFormasPagamento_Web()
        {
            // Executa em uma outra thread
            var t = new Thread(() =>
            {
                // Esta classe Device - torna disponível, para este metodo a thread principal, assim a thread atual pode alterar os componentes de tela sem problema, assim evitando a classe UIView e outros
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Abaixo o código que precisa ser executado na thread principal
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        try
                        {
                            // Dados principais
                            int idEmpresa = StorageEmpresa.IdEmpresa;
                            int idCliente = StorageUsuario.GetUserId();

                            // Booleans format as True or False, so company 5, pickup false and
                            // customer 12 give codEmpresa=5&permiteEntrega=False&codCliente=12.
                            var nomeMetodo = string.Format("Pedidos.svc/getFormasPagamentoGeralCliente?codEmpresa={0}&permiteEntrega={1}&codCliente={2}", idEmpresa, isRetiradaLojaFromFinalizaPedido, idCliente);

                            // Give the WebClient an event to execute when the data transfer is completed
                            string uri = http.GetUrl(nomeMetodo);

                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(uri));
                            http.proxy.DownloadStringCompleted += RespostaWeb_RecuperarFormasPagamento;
                        }
                        catch (Exception e)
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar as formas de pagamento.", "Ok");
                        }
                    }
                    else
                    {
                        DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
                    }
                });
            })
            { IsBackground = true };

            t.Start();
        }

        /// <summary>
        /// A non-null list is bound to the payment ListView; a null result or an exception alerts
        /// instead.
        /// </summary>
        private void RespostaWeb_RecuperarFormasPagamento(object sender, DownloadStringCompletedEventArgs e)
        {
            var t = new Thread(() =>
            {
                // Esta classe Device - torna disponível, para este metodo a thread principal, assim a thread atual pode alterar os componentes de tela sem problema, assim evitando a classe UIView e outros
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Abaixo o código que precisa ser executado na thread principal

                    // Deserialização do json que foi recebido
                    try
                    {
                        var formasPagamentoEncontradas = JsonManager.DeserializeObject<List<EntidadeFormaPagamento>>(e.Result, "result") as List<EntidadeFormaPagamento>;

                        if (formasPagamentoEncontradas != null)
                        {
                            SetEntidadeFormaPagamentoControleListView(formasPagamentoEncontradas);
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar as formas de pagamento.", "Ok");
                        }
                    }
                    catch (Exception xc)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar as formas de pagamento.", "Ok");
                    }
                });
            })
            { IsBackground = true };

            t.Start();
        }
        #endregion
        #region Código Verifica Voucher
        /// <summary>
        /// Posts the coupon check with the progress dialog open; offline, nothing is sent and no
        /// message shows.
        /// </summary>
        private void ValidarCupomVoucherPessoa_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                var t = new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string nomeMetodo = "Pedidos.svc/validarVoucherPessoa";
                            string postData = JsonManager.PostSerialize("dcVoucherPessoa", GetDCVoucherPessoa(), typeof(DCVoucherPessoa));

                            http = new BaseServer();
                            http.InicializaPOST(nomeMetodo, postData, RespostaWeb_ValidarCupomVoucherPessoa);
                        }
                        catch (Exception e)
                        {
                            SetVisibilidadeLabelResultadoCodigoCupom(false);
                            DialogProgress(false);
                        }
                    });
                });

                t.Start();
            }
        }

        /// <summary>
        /// Every outcome closes the progress dialog at the end of the main-thread block. The coupon
        /// is cleared first, so a failed or rejected check never leaves an older coupon applied.
        /// </summary>
        private void RespostaWeb_ValidarCupomVoucherPessoa(object sender, UploadStringCompletedEventArgs e)
        {
            SetVisibilidadeLabelResultadoCodigoCupom(false);

            var t = new Thread(() =>
            {
                // Esta classe Device - torna disponível, para este metodo a thread principal, assim a thread atual pode alterar os componentes de tela sem problema, assim evitando a classe UIView e outros
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Abaixo o código que precisa ser executado na thread principal
                    try
                    {
                        voucherPessoa = null;
                        var voucherStatus = JsonManager.DeserializeObject<EntidadeVoucherPessoa>(e.Result, "result") as EntidadeVoucherPessoa;

                        if (voucherStatus != null)
                        {
                            // Any status other than ok still gets an icon and message but is not
                            // kept as the active coupon.
                            if (voucherStatus.statusVoucher == StatusVoucher.ok)
                            {
                                voucherPessoa = voucherStatus;
                            }

                            var resultado = GetResultadoVerificaCodigoCupom(voucherStatus);
                            SetStatusVoucherResultadoIconImagem(voucherStatus.statusVoucher);
                            SetResultadoCodigoCupomLabel(resultado);
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível validar o cupom.", "Ok");
                        }
                    }
                    catch (Exception xc)
                    {
                        DisplayAlert("Atenção", "Não foi possível validar o cupom.", "Ok");
                    }

                    DialogProgress(false);
                });
            });

            t.Start();
        }

        /// <summary>
        /// Reads enderecoSelecionado.EnderecoId, so an address must be selected before a coupon is
        /// checked, even for store pickup.
        /// </summary>
        private DCVoucherPessoa GetDCVoucherPessoa()
        {
            // Origem vinda da pessoa e das configurações carregadas anteriormente

            return new DCVoucherPessoa
            {
                // Origem vindo da pessoa
                CodigoCupom = Cupom_Voucher_Entry.Text.Trim(),
                // Origem vinda das configurações
                IdEmpresa = StorageEmpresa.IdEmpresa, 
                IdPessoa = StorageUsuario.GetUserId(),   IsRetirada = isRetiradaLojaFromFinalizaPedido, IdEnderecoSelecionado = enderecoSelecionado.EnderecoId,
                ValorTotalCompra = TotalCompra
            };
        }

        /// <summary>
        /// Turns the server status into the user's message. A status or discount type not handled
        /// below gives an empty string, and the result row stays hidden.
        /// </summary>
        private string GetResultadoVerificaCodigoCupom(EntidadeVoucherPessoa voucher)
        {
            string resultado = string.Empty;

            if(voucher.statusVoucher == StatusVoucher.ok)
            {
                switch (voucher.TipoDesconto)
                {
                    case TipoDesconto.Percentual:
                        // The cast truncates, so 12.5 shows as "12%".
                        resultado = string.Format("Desconto de {0}% no total da sua compra!", (int)voucher.PercentualDesconto);
                        break;
                    case TipoDesconto.Valor:
                        // "C" uses the current culture's currency format, for example "R$ 10,00"
                        // under pt-BR.
                        resultado = string.Format("Desconto de {0} no total da sua compra!", voucher.ValorDesconto.ToString("C"));
                        break;
                    case TipoDesconto.TaxaEntregaGratis:
                        resultado = "Taxa de entrega Grátis!";
                        break;
                }
            }else
            {
                switch (voucher.statusVoucher)
                {
                    case StatusVoucher.erro:
                        resultado = "Erro inesperado!";
                        break;
                    case StatusVoucher.utilizado:
                        resultado = "Cupom já utilizado";
                        break;
                    case StatusVoucher.inexistente:
                        resultado = "Cupom inexistente";
                        break;
                    case StatusVoucher.tipoServicoNaoPermitido:
                        // The coupon is valid for the other mode: a pickup order reads "entrega em
                        // domicílio", a delivery order "retirada em loja".
                        resultado = String.Format("Cupom válido somente para {0}", isRetiradaLojaFromFinalizaPedido ? "entrega em domicílio" : "retirada em loja");
                        break;
                    case StatusVoucher.vencido:
                        resultado = "A data de validade do cupom expirou";
                        break;
                    case StatusVoucher.valorMinimoRequerido:
                        // Takes the minimum for the current mode and formats it with the default
                        // ToString, not currency.
                        resultado = String.Format("Valor de compra mínima de {0} não atingido", isRetiradaLojaFromFinalizaPedido ? voucher.ValorMinimoCompraRetirada : voucher.ValorMinimoCompraEntrega);
                        break;
                    case StatusVoucher.cidadeNaoPermite:
                        // Switches to the payment tab before listing the cities where the coupon
                        // applies.
                        abas.SetAba(NomeAba.pagamento);
                        resultado = "Cupom não válido para a cidade selecionada";
                        SetListaCidadesVoucherValido(voucher);
                        break;
                    default:
                        break;
                }
            }
            return resultado;
        }
        #endregion
        #region Métodos

        /// <summary>
        /// Clears the panel first, so each load replaces the old messages; a null or empty list
        /// leaves it empty.
        /// </summary>
        private void SetMensagensPagamentoOnline(List<EntidadeMensagem> mensagens)
        {
            Online_Pagamento_StackLayout.Children.Clear();

            if (mensagens != null && mensagens.Count > 0)
            {
                foreach (var item in mensagens)
                {
                    Online_Pagamento_StackLayout.Children.Add(GetMensageGrid(item));
                }
            }
        }

        /// <summary>
        /// Used for the summary panel and for the payment panel; the outer panel stays hidden
        /// unless there is at least one image, each 27 units high and loaded from the method's URL.
        /// </summary>
        private void SetImagensBandeiraCartaoAceito(StackLayout painelBandeiraCartao, StackLayout controleLista, List<EntidadeFormaPagamento> formasPagamento)
        {
            controleLista.Children.Clear();
            painelBandeiraCartao.IsVisible = false;

            if (formasPagamento != null && formasPagamento.Count > 0)
            {
                painelBandeiraCartao.IsVisible = true;

                foreach (var item in formasPagamento)
                {
                    controleLista.Children.Add(new Image { HeightRequest = 27, Source = item.UrlFormaPagamento });
                }
            }
        }

        /// <summary>
        /// Builds one black label per message, with the size and bold setting the server sent.
        /// </summary>
        private Label GetMensageGrid(EntidadeMensagem mensagem)
        {
            var mensagemLabel = new Label
            {
                Text = mensagem.Mensagem,
                FontSize = mensagem.TamanhoFonte,
                FontAttributes = (mensagem.IsNegrito) ? FontAttributes.Bold : FontAttributes.None,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            return mensagemLabel;
        }

        private void SetEntidadeFormaPagamentoControleListView(List<EntidadeFormaPagamento> formasPagamento)
        {
            // Setting null before the same list makes the ListView rebuild its cells, which
            // removes the highlight set by a cell tap.
            FormaPagamento_ListView.ItemsSource = null;
            FormaPagamento_ListView.ItemsSource = formasPagamento;
        }

        private void RecarregarFormaPagamentoNaEntrega_ControleListView()
        {
            // Does nothing until a list has been loaded.
            if (FormaPagamento_ListView.ItemsSource != null)
            {
                FormaPagamento_ListView.SelectedItem = null;
                SetEntidadeFormaPagamentoControleListView(FormaPagamento_ListView.ItemsSource as List<EntidadeFormaPagamento>);
            }
        }

        private void SetResultadoCodigoCupomLabel(string mensagem)
        {
            Resultado_VerificaCodigoCupom_Label.Text = mensagem;
            // An empty message hides the result row instead of showing a blank one.
            SetVisibilidadeLabelResultadoCodigoCupom(mensagem.Length > 0);
        }

        private void SetVisibilidadeLabelResultadoCodigoCupom(bool valor) { Resultado_VerificaCodigoCupom_Grid.IsVisible = valor; }

        /// <summary>
        /// Chooses Voucher_Sim_Icon18x.png for ok and Voucher_Nao_Icon18x.png for every other
        /// status.
        /// </summary>
        private void SetStatusVoucherResultadoIconImagem(StatusVoucher status) { Status_Voucher_Image.Source = String.Format("Voucher_{0}_Icon18x.png", status == StatusVoucher.ok ? "Sim" : "Nao"); }

        /// <summary>
        /// Lists only cities that allow the coupon, each with its minimum in currency; one city
        /// gives the singular title, two or more the plural, and none shows no alert.
        /// </summary>
        private void SetListaCidadesVoucherValido(EntidadeVoucherPessoa voucher)
        {
            int qtdCidadesValidas = 0;
            string titulo = "CUPOM VÁLIDO PARA";
            string valores = string.Empty;

            foreach (var cidade in voucher.cidadesEntrega)
            {
                if (cidade.IsPermiteVoucher)
                {
                    qtdCidadesValidas++;
                    valores += string.Format("- {0}\nCompra mínima: {1}\n\n",cidade.NomeCidade, cidade.ValorMinimoCompra.ToString("C"));
                }
            }

            if (qtdCidadesValidas == 1)
                DisplayAlert(titulo + " A CIDADE", valores, "Ok");
            else if (qtdCidadesValidas > 1)
                DisplayAlert(titulo + " AS CIDADES", valores, "Ok");
        }

        private bool IsPagamentoOnlineSelecionado()
        {
            return pagamentoOnlineSelecionado != null;
        }

        /// <summary>
        /// Dereferences the selection, so call it only after IsPagamentoOnlineSelecionado returns
        /// true.
        /// </summary>
        private bool IsPagamentoOnlineSelecionadoPagarAgora()
        {
            return pagamentoOnlineSelecionado.IsPagarAgora;
        }

        /// <summary>
        /// Empty coupon text sends nothing. A zero total is first filled from the cart so the
        /// server can compare it with the coupon's minimum.
        /// </summary>
        private void VerificaCodigoVoucher()
        {
            if (Cupom_Voucher_Entry.Text.Length > 0)
            {
                if (TotalCompra == 0)
                    TotalCompra = ManagerCarrinho.GetPrecoTotalProduto_Carrinho();

                ValidarCupomVoucherPessoa_Web();
            }
        }

        private void MensagemAlertaFormasPagamentoOnline()
        {
            DisplayAlert("Atenção", "Não foi possível recuperar a forma de pagamento online. \n\nVolte a página e tente novamente.", "Ok");
        }
        #endregion

        /// <summary>
        /// Restores the previously tapped cell to white with a gray 14-point label, then highlights
        /// the new cell and makes its label bold, white and 15-point.
        /// </summary>
        private void FormaPagamento_ViewCell_Tapped(object sender, EventArgs e)
        {
            if (FormaPagamento_viewCell != null)
            {
                FormaPagamento_viewCell.View.BackgroundColor = Color.White;
                NomePagamento.FontAttributes = FontAttributes.None;
                NomePagamento.TextColor = Color.Gray;
                NomePagamento.FontSize = 14;
            }

            FormaPagamento_viewCell = (ViewCell)sender;
            FormaPagamento_viewCell.View.BackgroundColor = Stylesheet.DefaultBackgroundColor;

            // Finds the label by its name inside the cell template.
            NomePagamento = FormaPagamento_viewCell.FindByName<Label>("NomePagamento");
            NomePagamento.FontAttributes = FontAttributes.Bold;
            NomePagamento.TextColor = Color.White;
            NomePagamento.FontSize = 15;
        }

        #region Eventos com o controles
        /// <summary>
        /// Each call adds another tap recognizer to both grids, so call it once or a single tap
        /// would push the page more than once.
        /// </summary>
        private void SetEventLabels()
        {
            // Inicialização dos eventos de labels
            NovoEnderecos_Grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    NovoEnderecos_OnGridClicked();
                })
            });
            MeusEnderecos_Grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    MeusEnderecos_OnGridClicked();
                })
            });
        }

        /// <summary>
        /// Sets the sign-up flag before pushing the address form so the new page can read it.
        /// </summary>
        private async void NovoEnderecos_OnGridClicked()
        {
            // Verific internet
            if (CrossConnectivity.Current.IsConnected)
            {
                // Passando só a var do parametro local
                isCadastrarFromFinalizaPedido = true;

                // Tipos de parametros
                await Navigation.PushAsync(new CadastroEndereco_Page(), true);

                // Para não rodar o código do evento que está na vriavel de socket
                isFinalizaPedido_Page = true;
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private async void MeusEnderecos_OnGridClicked()
        {
            // Verific internet
            if (CrossConnectivity.Current.IsConnected)
            {
                // Tipos de parametros
                await Navigation.PushAsync(new EnderecosEntrega_Page(), true);

                // Para não rodar o código do evento que está na vriavel de socket
                isFinalizaPedido_Page = true;
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        // As máscaras do cadastro, enquanto a pessoa digita
        private void Cpf_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The mask helper returns the Entry and it is assigned back to the field; the same
            // holds for both phone fields below.
            Cpf_Entry = Cliente.MaskCPF(Cpf_Entry, e);
        }

        private void TelCelular_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            TelCelular_Entry = Cliente.Mask_TelefoneCelular(TelCelular_Entry, e);
        }

        private void TelFixo_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            TelFixo_Entry = Cliente.Mask_TelefoneFixo(TelFixo_Entry, e);
        }
        #endregion
        #region Mensagens Usuario
        /// <summary>
        /// Formats both values as currency; with a minimum of 50 and a total of 32.9 under pt-BR it
        /// shows "R$ 50,00" and "R$ 32,90".
        /// </summary>
        private string GetMensagemValorPedidoNaoAtingido_Entrega()
        {
            string mensagemAlerta = string.Empty;
            mensagemAlerta = string.Format("PARA RECEBER SUA COMPRA NO ENDEREÇO SELECIONADO\n" +
                                            "Seu pedido deve ter o valor mínimo de {0}\n\n" +
                                            "No momento sua compra está no valor de {1}\n\n" +
                                            "Volte a página inicial e adicione mais produtos para atingir o valor mínimo.", ValorMinimiCompraEnderecoSelecionado.ToString("C"), TotalCompra.ToString("C")); ;
            return mensagemAlerta;
        }
        #endregion
    }
}
