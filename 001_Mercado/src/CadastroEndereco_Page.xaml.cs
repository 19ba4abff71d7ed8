/*
 * Registers a delivery address. On creation the page sends four web requests: a CEP lookup, the
 * cities the store delivers to, the user's saved addresses, and whether the store limits delivery
 * by distance. Each completion handler stores its result in a page field. Typing a full CEP looks
 * up the street, district, city and state and fills the entries; if the CEP is unknown, the user
 * can retry or switch to manual mode, where state and city come from pickers filled with the
 * delivery cities. Saving validates the entries, checks delivery either on the server or against
 * the city list, and then posts the new address. The Save button also opens the CEP search page
 * when its text is not "Salvar", and static flags on FinalizaPedido_Page and BuscaCEP_Page decide
 * where navigation goes after saving and whether a searched CEP is loaded on return.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastroEndereco_Page : ContentPage
    {
        #region [VARIAVEIS]

        /// <summary>
        /// The user's existing addresses, filled by RecuperaUsuario_UploadStringCompleted and read
        /// by GerenciaEnderecoPrincipal; it stays null until that request succeeds.
        /// </summary>
        private List<Endereco> ListaEndereco { get; set; }
        /// <summary>
        /// Cities and states the store delivers to, filled by
        /// RecuperaCidadesEstadoEntrega_DownloadStringCompleted. While it is null, every city check
        /// fails and the manual pickers cannot be filled.
        /// </summary>
        private List<EntidadeCidadeEstado> cidadesEstadoEntrega { get; set; }
        /// <summary>
        /// Last address returned by a successful CEP lookup.
        /// </summary>
        private Endereco endereco { get; set; }
        /// <summary>
        /// Set only by the bool constructor; when true, the hardware back button also pops this
        /// page.
        /// </summary>
        private bool IsNovoCadastro;
        /// <summary>
        /// True when the server reports that the store restricts delivery by distance;
        /// Salvar_ButtonClicked then validates through the server instead of against the city list.
        /// </summary>
        private bool IsLimeteDistanciaEntrega;
        /// <summary>
        /// Payload of the most recent save, kept so CadastrarEndereco_UploadStringCompleted can
        /// store the new id on it and pass it to EnderecosEntrega_Page.
        /// </summary>
        private DCEndereco EnderecoJson { get; set; }
        /// <summary>
        /// The constructor starts a lookup while the CEP is still empty; this flag makes that first
        /// completion be skipped, so the empty result does not bring up the "CEP not found"
        /// options.
        /// </summary>
        private bool IsPrimeiraBuscaCep = true;
        /// <summary>
        /// WebClient used only through the handler attached in SendData_WebService.
        /// </summary>
        private WebClient http = new WebClient();
        /// <summary>
        /// Shared request helper. The GET calls reuse it, while the POST calls replace it with a
        /// new instance before creating their client.
        /// </summary>
        private BaseServer server = new BaseServer();
        #endregion

        #region [INIT]
        /// <summary>
        /// Default constructor; IsNovoCadastro stays false, so the back button keeps the base
        /// behaviour.
        /// </summary>
        public CadastroEndereco_Page()
        {
            InitializeComponent();
            // Entries start as empty strings, so the later Trim and Length calls in validation and
            // lookup have text to work on.
            LimpaTextoDosControlesPrimarios();

            // When opened from the order-finishing flow the title changes; the same flag later
            // decides whether saving returns there or goes back to the root page.
            if (FinalizaPedido_Page.isCadastrarFromFinalizaPedido)
                Title = "Adicionar endereço";

            AwakeMetodos();
        }
        public CadastroEndereco_Page(bool _novoCadastro)
        {
            InitializeComponent();
            LimpaTextoDosControlesPrimarios();
            IsNovoCadastro = _novoCadastro;

            if (FinalizaPedido_Page.isCadastrarFromFinalizaPedido)
                Title = "Adicionar endereço";

            AwakeMetodos();
        }

        /// <summary>
        /// Starts the four startup requests. The worker thread hands the work straight back to the
        /// main thread, where StarWebServiceCep and RecuperaCidadesEstadoEntrega start their
        /// downloads in this order and the other two queue further main-thread work of their own.
        /// No result is available when the constructor returns.
        /// </summary>
        private void AwakeMetodos()
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Runs with the CEP entry still empty; IsPrimeiraBuscaCep makes the handler
                    // ignore this result.
                    StarWebServiceCep();
                    RecuperaCidadesEstadoEntrega();
                    RecuperaEnderecos_Server();
                    VerificaLojaLimeteEntregaPorDistancia();
                });

            })).Start();
        }
        #endregion

        #region [VOID]

        #region [ON]
        /// <summary>
        /// For a new registration the page is popped explicitly before the base handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsNovoCadastro)
            {
                Navigation.PopAsync();
            }

            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// On return from BuscaCEP_Page with a chosen CEP, the CEP is copied from StorageUsuario
        /// and the flag is cleared so a later appearance does not load it again.
        /// </summary>
        protected override void OnAppearing()
        {
            if (BuscaCEP_Page.isCepBuscado)
            {
                // Setting the text raises CepEntry_TextChanged, which starts the CEP lookup once
                // the value reaches the entry's MaxLength.
                Cep_Entry.Text = StorageUsuario.CEP;
                BuscaCEP_Page.isCepBuscado = false;

                //LIMPA DEMAIS CAMPOS
                Numero_Entry.Text = string.Empty;
                // Number and complement belong to the previous address, so they are cleared
                // together with the CEP change.
                Complemento_Entry.Text = string.Empty;
            }
            base.OnAppearing();
        }
        #endregion

        /// <summary>
        /// Asks the server whether the company limits delivery by distance. Without a connection it
        /// is skipped and IsLimeteDistanciaEntrega stays false; errors while starting the request
        /// are swallowed.
        /// </summary>
        private void VerificaLojaLimeteEntregaPorDistancia()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string url = server.GetUrl("Enderecos.svc/isLimiteDistanciEntrega?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString());
                            server.CreateWebClientGET();
                            server.proxy.DownloadStringAsync(new Uri(url));
                            server.proxy.DownloadStringCompleted += VerificaLojaLimeteEntregaPorDistancia_DownloadStringCompleted;
                        }
                        catch (Exception e)
                        {

                        }
                    });
                }))
                { IsBackground = true }
                .Start();
            }
        }
        /// <summary>
        /// The flag is reset before parsing, so a false or unparsable result leaves the store
        /// treated as unrestricted; only a true result sets it and warns the user.
        /// </summary>
        private void VerificaLojaLimeteEntregaPorDistancia_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsLimeteDistanciaEntrega = false;
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if ((bool)JsonManager.DeserializeObject<bool>(e.Result, "result"))
                        {
                            IsLimeteDistanciaEntrega = true;
                            MensagemAvisoLojaControlaDistancia();
                        }                        
                    }
                    catch (Exception ex)
                    {

                    }
                });
            }))
            { IsBackground = true }
            .Start();
        }
        /// <summary>
        /// Yes/no alert; answering yes opens the store's delivery-fee page in the browser.
        /// </summary>
        private async void MensagemAvisoLojaControlaDistancia()
        {
            if (await DisplayAlert("ATENÇÃO", "NOSSA LOJA POSSUI LIMITAÇÃO DE ENTREGA POR REGIÃO. \n" +
                                              "\nDeseja verificar a disponibilidade de entrega para o seu endereço?", "SIM", "NÃO"))
            {
                OpenUrlInfoTaxaEntrega();
            }
        }

        private async void OpenUrlInfoTaxaEntrega()
        {
            try
            {
                // The address is built from the store's site URL, with the company id as cE and
                // the branch id as cF; for example, company 3 and branch 1 give
                // .../Home/InfoTaxaEntrega?cE=3&cF=1.
                await Launcher.OpenAsync($@"{StorageEmpresa.SiteUrl}/Home/InfoTaxaEntrega?cE={StorageEmpresa.IdEmpresa}&cF={StorageEmpresa.IdFilial}");
            }
            catch (Exception e)
            {
                // If the launcher fails, for example because no app can open the link, this alert
                // is shown instead of an unhandled exception.
                await DisplayAlert("Atenção", "Não foi possível abrir a página neste momento.\n\nTente novamente mais tarde.", "OK");
            }
        }

        #region [GENERALIDADES]
        /// <summary>
        /// Builds the compact address sent for the distance check; both the state name and the
        /// state abbreviation take the state entry's text. With street "Rua A", number "10",
        /// district "Centro", city "Campinas" and state "SP", LogradouroNumero is "Rua A, 10" and
        /// BairroCidadeEstado is "Centro, Campinas-SP".
        /// </summary>
        private EntidadeEnderecoResumido GetEntidadeEnderecoResumidoDosControles()
        {
            EntidadeEnderecoResumido e = new EntidadeEnderecoResumido();
            e.CodEmpresa = StorageEmpresa.IdEmpresa;
            e.Cep = Cep_Entry.Text;
            e.Logradouro = Logradouro_Entry.Text;
            e.Bairro = Bairro_Entry.Text;
            e.Cidade = Cidade_Entry.Text;
            e.NomeEstado = Estado_Entry.Text;
            e.SiglaEstado = Estado_Entry.Text;
            e.LogradouroNumero = $"{(Logradouro_Entry.Text.Trim())}, {Numero_Entry.Text.Trim()}";
            e.BairroCidadeEstado = $"{Bairro_Entry.Text.Trim()}, {Cidade_Entry.Text.Trim()}-{Estado_Entry.Text.Trim()}";
            return e;
        }

        /// <summary>
        /// Clears CEP, state and city, then the secondary fields; the constructors use it so every
        /// entry starts empty.
        /// </summary>
        private void LimpaTextoDosControlesPrimarios()
        {
            Cep_Entry.Text = string.Empty;
            Estado_Entry.Text = string.Empty;
            Cidade_Entry.Text = string.Empty;
            LimpaTextoDosControlesSecundarios();
        }
        /// <summary>
        /// Clears street, number, district and complement but keeps CEP, state and city; used when
        /// the user retries a CEP or switches to manual entry.
        /// </summary>
        private void LimpaTextoDosControlesSecundarios()
        {
            Logradouro_Entry.Text = string.Empty;
            Numero_Entry.Text = string.Empty;
            Bairro_Entry.Text = string.Empty;
            Complemento_Entry.Text = string.Empty;
        }

        #region [WEB SERVICE]

        /// <summary>
        /// Starts a GET lookup for the CEP in the entry, with dashes removed and spaces trimmed, so
        /// "12345-678" is sent as "12345678". The progress overlay shown here is hidden by
        /// StarWebServiceCep_DownloadStringCompleted, or right here if building or starting the
        /// request throws.
        /// </summary>
        private void StarWebServiceCep()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                try
                {
                    string url = server.GetUrl("Enderecos.svc/getEndereco?cep=" + Cep_Entry.Text.Replace("-", "").Trim());
                    server.CreateWebClientGET();
                    server.proxy.DownloadStringAsync(new Uri(url));
                    server.proxy.DownloadStringCompleted += StarWebServiceCep_DownloadStringCompleted;
                }
                catch (Exception c)
                {
                    DialogProgress(false);
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// Parses the lookup result on the main thread. A non-null address fills the entries and
        /// shows the form. A null result turns the Save button into "Não sei meu CEP", hides the
        /// form and offers retry or manual entry. Parse errors are swallowed, and the overlay is
        /// hidden in every case.
        /// </summary>
        private void StarWebServiceCep_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (!IsPrimeiraBuscaCep)
                        {
                            // The `as` cast gives null when the result is not an
                            // EntidadeEnderecoApp, and that null is handled as an unknown CEP.
                            EntidadeEnderecoApp enderecoApp = JsonManager.DeserializeObject<EntidadeEnderecoApp>(e.Result, "result") as EntidadeEnderecoApp;
                            if (enderecoApp != null)
                            {
                                endereco = new Endereco()
                                {
                                    Cep = enderecoApp.Cep,
                                    Logradouro = enderecoApp.Logradouro,
                                    Numero = enderecoApp.Numero,
                                    Complemento = enderecoApp.Complemento,
                                    Bairro = enderecoApp.Bairro,
                                    Localidade = enderecoApp.Localidade,
                                    Uf = enderecoApp.Uf
                                };

                                if (SetEnderecoControls(endereco))
                                {
                                    ManagerContainer();
                                    // ManagerContainer focuses the number entry; CallBack moves
                                    // focus to the street entry instead when the lookup returned a
                                    // blank street.
                                    CallBack();

                                    //FOCUS NO CONTROLE
                                    Numero_Entry.Focus();
                                }
                            }
                            else
                            {
                                // With this text, Salvar_ButtonClicked opens the CEP search page
                                // instead of saving.
                                Salvar_Button.Text = "Não sei meu CEP";
                                DadosEndereco_Container_Grid.IsVisible = false;
                                CepInvalidoMensagemDeOpcoes();
                            }
                        }

                        // Cleared after every completion, so only the result of the startup lookup
                        // is skipped.
                        IsPrimeiraBuscaCep = false;
                    }
                    catch (Exception exp)
                    {

                    }
                    DialogProgress(false);
                });
            })).Start();


        }

        /// <summary>
        /// Asks what to do after an unknown CEP. Retry clears the secondary fields and focuses the
        /// CEP entry. Manual entry shows the form with state and city pickers in place of the
        /// entries, fills the pickers from the delivery cities and makes the button save again. If
        /// the sheet is dismissed without a choice, nothing changes.
        /// </summary>
        private async void CepInvalidoMensagemDeOpcoes()
        {
            string action = await DisplayActionSheet("CEP NÃO ENCONTRADO\nO que deseja fazer?", null, null, "TENTAR OUTRO CEP", "DIGITAR ENDEREÇO MANUALMENTE");

            if (action == "TENTAR OUTRO CEP")
            {
                LimpaTextoDosControlesSecundarios();
                Cep_Entry.Focus();
            }
            else if (action == "DIGITAR ENDEREÇO MANUALMENTE")
            {
                LimpaTextoDosControlesSecundarios();
                DadosEndereco_Container_Grid.IsVisible = true;
                // The hidden entries still feed validation and the saved payload; the picker
                // handlers copy each selection into them.
                Estado_Entry.IsVisible = false;
                Cidade_Entry.IsVisible = false;
                Estado_Picker.IsVisible = true;
                Cidade_Picker.IsVisible = true;
                SetEstadoCidadeDisponivelEmControles();
                Salvar_Button.Text = "Salvar";
                Logradouro_Entry.Focus();
            }
        }

        /// <summary>
        /// Fills the visible fields from a looked-up address and clears the complement; the number
        /// is left as typed. A null address changes nothing and gives false.
        /// </summary>
        private bool SetEnderecoControls(Endereco endereco)
        {
            if (endereco != null)
            {
                Logradouro_Entry.Text = endereco.Logradouro;
                Bairro_Entry.Text = endereco.Bairro;
                Complemento_Entry.Text = "";
                Cidade_Entry.Text = endereco.Localidade;
                Estado_Entry.Text = endereco.Uf;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts the form in lookup mode: state and city appear as entries filled by the lookup, the
        /// pickers are hidden and the button text goes back to "Salvar".
        /// </summary>
        private void ManagerContainer()
        {
            Estado_Entry.IsVisible = true;
            Cidade_Entry.IsVisible = true;
            Estado_Picker.IsVisible = false;
            Cidade_Picker.IsVisible = false;
            DadosEndereco_Container_Grid.IsVisible = true;
            Salvar_Button.Text = "Salvar";
            Numero_Entry.Focus();
        }

        private void CallBack()
        {
            bool isLogradouroEmpty = (Logradouro_Entry.Text.Trim().Length == 0);
            if (isLogradouroEmpty)
            {
                Logradouro_Entry.Focus();
            }
            else
            {
                Numero_Entry.Focus();
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when every check passes. The checks run in a fixed order and stop at
        /// the first failure, which shows an alert and focuses that field: CEP at full length,
        /// street of at least 4 characters, a number that is not blank and is accepted by
        /// Endereco.ValidaCampoNumero, a complement of at least 4 characters, a district of at
        /// least 2, and state and city not blank. Lengths are counted after trimming, so the
        /// complement "Casa" passes and "Ap" fails.
        /// </summary>
        private bool IsValidateControlsEmpty()
        {
            // The CEP counts as complete only when its text, as shaped by Endereco.Mask_Cep, fills
            // the entry's MaxLength.
            if (Cep_Entry.Text.Trim().Length == Cep_Entry.MaxLength)
            {
                if (Logradouro_Entry.Text.Trim().Length >= 4)
                {
                    if (Numero_Entry.Text.Trim() != string.Empty)
                    {
                        if (Endereco.ValidaCampoNumero(Numero_Entry.Text))
                        {
                            if (Complemento_Entry.Text.Trim().Length >= 4)
                            {
                                if (Bairro_Entry.Text.Trim().Length >= 2)
                                {
                                    if (Estado_Entry.Text.Trim() != string.Empty)
                                    {
                                        if (Cidade_Entry.Text.Trim() != string.Empty)
                                        {
                                            return true;
                                        }
                                        else
                                        {
                                            DisplayAlert("Atenção", "Campo CIDADE em branco.", "Ok");
                                            Cidade_Entry.Focus();
                                        }
                                    }
                                    else
                                    {
                                        DisplayAlert("Atenção", "Campo ESTADO em branco.", "Ok");
                                        Estado_Entry.Focus();
                                    }
                                }
                                else
                                {
                                    DisplayAlert("Atenção", "Campo BAIRRO inválido.", "Ok");
                                    Bairro_Entry.Focus();
                                }
                            }
                            else
                            {
                                DisplayAlert("CAMPO COMPLEMENTO INVÁLIDO", "Exemplos:\n-Casa\n-Apartamento 402 Bloco A\n-Fundos...", "Ok");
                                Complemento_Entry.Focus();
                            }
                        }
                        else
                        {
                            DisplayAlert("Campo NÚMERO inválido.", "Coloque o número de sua residência...", "Ok");
                            Numero_Entry.Focus();
                        }
                    }
                    else
                    {
                        DisplayAlert("Atenção", "Campo NÚMERO inválido.", "Ok");
                        Numero_Entry.Focus();
                    }
                }
                else
                {
                    DisplayAlert("Atenção", "Campo RUA inválido.", "Ok");
                    Logradouro_Entry.Focus();
                }
            }
            else
            {
                DisplayAlert("Atenção", "Campo CEP inválido.", "Ok");
                Cep_Entry.Focus();
            }

            return false;
        }

        #region [REST SERVICE]
        /// <summary>
        /// Only attaches the completion handler to the page's own WebClient;
        /// Http_UploadStringCompleted then shows the server's reply when an upload on that client
        /// finishes.
        /// </summary>
        private void SendData_WebService()
        {
            http.UploadStringCompleted += Http_UploadStringCompleted;
        }

        private void Http_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            DisplayAlert("Atenção", "Dados Salvos. \n" + e.Result, "Ok");
        }

        /// <summary>
        /// Copies the entries into an Endereco, mapping state to Uf and city to Localidade.
        /// </summary>
        private Endereco GetEndereco()
        {
            Endereco endereco = new Endereco()
            {
                Cep = Cep_Entry.Text,
                Logradouro = Logradouro_Entry.Text,
                Numero = Numero_Entry.Text,
                Bairro = Bairro_Entry.Text,
                Complemento = Complemento_Entry.Text,
                Uf = Estado_Entry.Text,
                Localidade = Cidade_Entry.Text,
            };
            return endereco;
        }

        /// <summary>
        /// Builds the save payload: id 0 for a new address, PessoaId parsed from the stored user id
        /// (which throws if that is not a number), and the CEP with its mask removed. The callers
        /// build it inside their try blocks, so a parse failure or an unloaded address list ends in
        /// their failure alert.
        /// </summary>
        private DCEndereco GetDCEndereco()
        {
            return new DCEndereco()
            {
                EnderecoId = 0,
                PessoaId = Int32.Parse(StorageUsuario.UserID),
                CEP = Cliente.RemoveMask(Cep_Entry.Text),
                Logradouro = Logradouro_Entry.Text,
                Numero = Numero_Entry.Text,
                Bairro = Bairro_Entry.Text,
                Complemento = Complemento_Entry.Text,
                Estado = Estado_Entry.Text,
                Cidade = Cidade_Entry.Text,
                IsPrincipal = GerenciaEnderecoPrincipal(),
                Observacao = ""
            };
        }

        /// <summary>
        /// True only when none of the user's addresses is the principal one, so the first address
        /// saved, or one saved while no principal exists, becomes principal. An empty list gives
        /// true; a null list throws.
        /// </summary>
        private bool GerenciaEnderecoPrincipal()
        {
            foreach (var e in ListaEndereco)
            {
                if (e.IsEnderecoPrincipal)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Used after a save outside the order-finishing flow; once the user closes the alert, the
        /// navigation stack is unwound to the root.
        /// </summary>
        private async void BackHomePage()
        {
            await DisplayAlert(string.Format(StorageEmpresa.NomeLoja), "Seu novo ENDEREÇO foi cadastrado com sucesso.", "Ok");
            await Navigation.PopToRootAsync();
        }

        #endregion

        #region [EVT]
        /// <summary>
        /// The button's role depends on its text. As "Salvar", it needs a connection and valid
        /// fields, then checks delivery on the server when the store limits by distance, or against
        /// the local city list otherwise, and only then saves. With any other text it opens the CEP
        /// search page.
        /// </summary>
        private void Salvar_ButtonClicked(object sender, EventArgs e)
        {
            if (Salvar_Button.Text == "Salvar")
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    if (IsValidateControlsEmpty())
                    {
                        if (IsLimeteDistanciaEntrega)
                        {
                            // Here the save happens in ValidaEnderecoPorDistancia's completion,
                            // and only if the server accepts the address.
                            ValidaEnderecoPorDistancia();
                        }
                        else if (ValidaCidadesEntrega())
                        {
                            CadastrarEndereco();
                        }
                        else
                        {
                            DisplayAlert(StorageEmpresa.NomeLoja, GetMensagemCidadeSemDisponibilidadeEntrega(), "Ok");
                        }
                    }
                }
                else
                {
                    DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
                }
            }
            else
            {
                LoadPageBuscaCEP();
            }
        }

        /// <summary>
        /// Builds the "no delivery" message, listing the delivery cities under a singular or plural
        /// heading. With city "X" and delivery cities A and B, "...cidade de: X" is followed by
        /// "\n\nCIDADES DISPONÍVEIS\n- A\n- B\n". An empty list adds no heading, and a null list
        /// adds nothing.
        /// </summary>
        private string GetMensagemCidadeSemDisponibilidadeEntrega()
        {
            string msg = (string.Format("Infelizmente não realizamos entrega na cidade de: {0}", Cidade_Entry.Text));
            if (cidadesEstadoEntrega != null)
            {
                msg += (cidadesEstadoEntrega.Count == 1 ? "\n\nCIDADE DISPONÍVEL\n" : cidadesEstadoEntrega.Count > 1 ? "\n\nCIDADES DISPONÍVEIS\n" : string.Empty);
                foreach (var item in cidadesEstadoEntrega)
                {
                    msg += string.Format("- {0}\n", item.Cidade);
                }
            }
            return msg;
        }
        /// <summary>
        /// Compares the city entry with each delivery city, ignoring case and surrounding spaces,
        /// so " campinas " matches "Campinas". A null list, meaning the cities never loaded,
        /// rejects every city.
        /// </summary>
        private bool ValidaCidadesEntrega()
        {
            if (cidadesEstadoEntrega != null)
            {
                foreach (EntidadeCidadeEstado cidade in cidadesEstadoEntrega)
                {
                    if (cidade.Cidade.ToLower().Trim() == Cidade_Entry.Text.ToLower().Trim())
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #region [REST SERVICE]
        /// <summary>
        /// Loads the company's delivery cities with a GET. If starting the request fails, the
        /// overlay is hidden and an alert is shown; without a connection only the alert appears.
        /// </summary>
        public void RecuperaCidadesEstadoEntrega()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    string url = server.GetUrl("Empresa.svc/getCidadesEstadoEntrega?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString());
                    server.CreateWebClientGET();
                    server.proxy.DownloadStringAsync(new Uri(url));
                    server.proxy.DownloadStringCompleted += RecuperaCidadesEstadoEntrega_DownloadStringCompleted;
                }
                catch (Exception ex)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível recuperar as cidades que faz entrega.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Stores the deserialized list on the main thread. The `as` cast leaves the field null
        /// when the result is not a list, while an exception shows an alert.
        /// </summary>
        private void RecuperaCidadesEstadoEntrega_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        cidadesEstadoEntrega = JsonManager.DeserializeObject<List<EntidadeCidadeEstado>>(e.Result, "result") as List<EntidadeCidadeEstado>;
                    }
                    catch (Exception exp)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar as cidades que faz entrega.", "Ok");
                    }
                });
            })).Start();
        }

        /// <summary>
        /// Fills the state picker with each distinct state from the delivery cities, in list order.
        /// Selecting the first state raises Estado_Picker_SelectedIndexChanged, which fills the
        /// city picker and copies the state into the hidden entry.
        /// </summary>
        private void SetEstadoCidadeDisponivelEmControles()
        {
            if (cidadesEstadoEntrega != null)
            {
                foreach (EntidadeCidadeEstado item in cidadesEstadoEntrega)
                {
                    if (!Estado_Picker.Items.Contains(item.Estado))
                    {
                        Estado_Picker.Items.Add(item.Estado);
                    }
                }

                if (Estado_Picker.Items.Count > 0)
                {
                    Estado_Picker.SelectedIndex = 0;
                }
            }
            else
            {
                DisplayAlert("Atenção", "Não foi possível recuperar as cidades que faz entrega.", "Ok");
            }
        }

        /// <summary>
        /// Posts the user id to fetch the user's saved addresses, which GerenciaEnderecoPrincipal
        /// uses when saving. Without a connection it is skipped and ListaEndereco stays null.
        /// </summary>
        private void RecuperaEnderecos_Server()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string url = server.GetUrl("Enderecos.svc/getEnderecos");
                            // The user id is serialized as an int under the codUsuario key.
                            string postData = JsonManager.PostSerialize("codUsuario", StorageUsuario.UserID, typeof(int));
                            server = new BaseServer();
                            server.CreateWebClientPOST();
                            server.proxy.UploadStringAsync(new Uri(url), "POST", postData);
                            server.proxy.UploadStringCompleted += RecuperaUsuario_UploadStringCompleted;
                        }
                        catch (Exception ex)
                        {
                            DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                        }
                    });
                }))
                { IsBackground = true }
                .Start();
            }
        }

        /// <summary>
        /// Converts the returned addresses to Endereco on the main thread. A null list or a parse
        /// error shows an alert and leaves ListaEndereco unchanged.
        /// </summary>
        private void RecuperaUsuario_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var enderecos = JsonManager.DeserializeObject<List<EntidadeEndereco>>(e.Result, "result") as List<EntidadeEndereco>;
                        if (enderecos != null)
                        {
                            ListaEndereco = CastListEntidadeEnderecoToEndereco(enderecos);
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                        }
                    }
                    catch (Exception exp)
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                    }
                });
            })).Start();
        }

        /// <summary>
        /// Maps each server address to one Endereco, keeping the order; Cidade becomes Localidade,
        /// Estado becomes Uf, and the principal flag is carried over.
        /// </summary>
        private List<Endereco> CastListEntidadeEnderecoToEndereco(List<EntidadeEndereco> enderecos)
        {
            var list = new List<Endereco>();
            foreach (var item in enderecos)
            {
                var e = new Endereco
                {
                    Id = item.EnderecoId,
                    Cep = item.CEP,
                    Logradouro = item.Logradouro,
                    Numero = item.Numero,
                    Bairro = item.Bairro,
                    Complemento = item.Complemento,
                    Localidade = item.Cidade,
                    Uf = item.Estado,
                    IsEnderecoPrincipal = item.IsPrincipal
                };
                list.Add(e);
            }

            return list;
        }

        /// <summary>
        /// Turns the saved payload into the entity used by the address-selection page and adds
        /// display strings. With street "Rua A", number "10", district "Centro", city "Campinas",
        /// state "SP" and complement "Casa", these are "Rua A, 10", "Centro - Campinas/SP" and
        /// "Centro - Casa". With an empty complement the last one is just "Centro", because Trim
        /// removes the trailing space.
        /// </summary>
        private EntidadeEndereco CastEntidadeEndereco(DCEndereco dcEndereco)
        {
            EntidadeEndereco e = new EntidadeEndereco()
            {
                EnderecoId = dcEndereco.EnderecoId,
                CEP = dcEndereco.CEP,
                Logradouro = dcEndereco.Logradouro,
                Numero = dcEndereco.Numero,
                Bairro = dcEndereco.Bairro,
                Cidade = dcEndereco.Cidade,
                Estado = dcEndereco.Estado,
                Complemento = dcEndereco.Complemento,
                IsPrincipal = dcEndereco.IsPrincipal,
                //PREENCHIMENTO CONTROLES DE INTERAFECE
                LogradouroNumero = $"{dcEndereco.Logradouro}, {dcEndereco.Numero}",
                BairroCidadeEstado = $"{dcEndereco.Bairro} - {dcEndereco.Cidade}/{dcEndereco.Estado}",
                BairroComplemento = $"{dcEndereco.Bairro} {(dcEndereco.Complemento != string.Empty ? $"- {dcEndereco.Complemento}" : "")}".Trim()
            };

            return e;
        }

        /// <summary>
        /// Builds the payload, keeps it in EnderecoJson for the completion handler and posts it.
        /// The overlay shown here is hidden by CadastrarEndereco_UploadStringCompleted, or right
        /// away if building or starting the request throws.
        /// </summary>
        private void CadastrarEndereco()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    EnderecoJson = GetDCEndereco();
                    string url = server.GetUrl("Enderecos.svc/novoEndereco");
                    string postData = JsonManager.PostSerialize("dcEndereco", EnderecoJson, typeof(DCEndereco));
                    server = new BaseServer();
                    server.CreateWebClientPOST();
                    server.proxy.UploadStringAsync(new Uri(url), "POST", postData);
                    server.proxy.UploadStringCompleted += CadastrarEndereco_UploadStringCompleted;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível CADASTRAR o endereço.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// The server answers with the new address id, and only a positive id counts as success.
        /// The id is stored on the payload. When the page came from the order-finishing flow, the
        /// converted address becomes the selected delivery address, the flag is cleared and the
        /// page pops back; otherwise the user is told and taken to the root. The overlay is hidden
        /// whatever the outcome.
        /// </summary>
        private void CadastrarEndereco_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                int id = (int)JsonManager.DeserializeObject<int>(e.Result, "result");
                if (id > 0)
                {
                    try
                    {
                        //SALVA OS NOVOS DADOS DE ENDERECO RECUPERADO DO WEBSERVICE
                        EnderecoJson.EnderecoId = id;
                        if (FinalizaPedido_Page.isCadastrarFromFinalizaPedido)
                        {
                            EnderecosEntrega_Page.EnderecoSelecionado = CastEntidadeEndereco(EnderecoJson);
                        }
                    }
                    catch (Exception exp)
                    {
                        DisplayAlert("Atenção", "Não foi possível SALVAR o endereço na memória interna.", "Ok");
                    }

                    if (FinalizaPedido_Page.isCadastrarFromFinalizaPedido)
                    {
                        // Cleared before popping, so a later visit to this page from elsewhere
                        // gets the default title and returns home after saving.
                        FinalizaPedido_Page.isCadastrarFromFinalizaPedido = false;
                        Navigation.PopAsync();
                    }
                    else
                    {
                        BackHomePage();
                    }
                }
                else
                {
                    DisplayAlert("Atenção", "Não foi possível CADASTRAR o endereço. \n\nVolte e tente novamente.", "Ok");
                }
            }
            catch (Exception)
            {
                DisplayAlert("Atenção1", "Não foi possível CADASTRAR o endereço.", "Ok");
            }

            DialogProgress(false);
        }

        /// <summary>
        /// Posts the compact address so the server can check it against the store's distance limit.
        /// EnderecoJson is rebuilt here too, so a bad user id or an unloaded address list fails
        /// before the request is sent and shows the alert.
        /// </summary>
        private void ValidaEnderecoPorDistancia()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    EnderecoJson = GetDCEndereco();
                    string url = server.GetUrl("Enderecos.svc/isValidaDistanciEntregaEndereco");
                    string postData = JsonManager.PostSerialize("enderecoCliente", GetEntidadeEnderecoResumidoDosControles(), typeof(EntidadeEnderecoResumido));
                    server = new BaseServer();
                    server.CreateWebClientPOST();
                    server.proxy.UploadStringAsync(new Uri(url), "POST", postData);
                    server.proxy.UploadStringCompleted += ValidaEnderecoPorDistancia_UploadStringCompleted;
                }
                catch (Exception c)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível realizar a validação por distância.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// A true result goes on to CadastrarEndereco; a false or unparsable result tells the user
        /// there is no delivery to this address.
        /// </summary>
        private void ValidaEnderecoPorDistancia_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                bool result = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
                if (result)
                {
                    CadastrarEndereco();
                }
                else
                {
                    DisplayAlert("Desculpe!", "Não disponibilizamos entrega para o endereço informado.", "Ok");
                }
            }
            catch (Exception)
            {
                DisplayAlert("Desculpe!", "Não disponibilizamos entrega para o endereço informado.", "Ok");
            }

            DialogProgress(false);
        }
        #endregion

        /// <summary>
        /// Applies the CEP mask, then starts the lookup as soon as the text reaches the entry's
        /// MaxLength. Connectivity is checked here through NetworkInterface, and StarWebServiceCep
        /// checks it again through CrossConnectivity.
        /// </summary>
        private void CepEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Endereco.Mask_Cep(Cep_Entry, e);

            if (e.NewTextValue.ToString().Length == Cep_Entry.MaxLength)
            {
                //SE A CONEXÃO COM INTERNET ESTIVER HABILITADA
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    StarWebServiceCep();
                }
                else
                {
                    DisplayAlert("Atenção", "Sem conexão com a INTERNET", "Ok");
                }
            }
        }

        private void BuscaCEP_ToolbarItem_Clicked(object sender, EventArgs e)
        {
            LoadPageBuscaCEP();
        }

        /// <summary>
        /// When this page shows again after the search page, OnAppearing reads
        /// BuscaCEP_Page.isCepBuscado and StorageUsuario.CEP.
        /// </summary>
        private async void LoadPageBuscaCEP()
        {
            await Navigation.PushAsync(new BuscaCEP_Page());
        }

        /// <summary>
        /// Opens any URL with the system launcher and shows an alert instead of throwing if it
        /// cannot.
        /// </summary>
        private async void OpenUrlApp(string url)
        {
            try
            {
                await Launcher.OpenAsync(url);
            }
            catch (Exception e)
            {
                await DisplayAlert("Atenção", "Não foi possível abrir a página neste momento.\n\nTente novamente mais tarde.", "OK");
            }
        }

        #region [COMPONENT]
        /// <summary>
        /// Shows or hides the loading overlay and its spinner together.
        /// </summary>
        private void DialogProgress(bool status)
        {
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }
        #endregion

        /// <summary>
        /// Rebuilds the city picker with the selected state's cities, selects the first one (which
        /// Cidade_Picker_SelectedIndexChanged copies into Cidade_Entry), and copies the state into
        /// Estado_Entry. Does nothing until the delivery cities have loaded.
        /// </summary>
        private void Estado_Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Estado_Picker.Items != null && this.cidadesEstadoEntrega != null)
            {
                Cidade_Picker.Items.Clear();
                foreach (EntidadeCidadeEstado item in cidadesEstadoEntrega)
                {
                    if (Estado_Picker.SelectedItem.ToString() == item.Estado)
                    {
                        Cidade_Picker.Items.Add(item.Cidade);
                    }
                }

                if (Cidade_Picker.Items.Count > 0)
                {
                    Cidade_Picker.SelectedIndex = 0;
                }
                Estado_Entry.Text = Estado_Picker.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Keeps the hidden city entry in step with the picker; the null check covers a picker with
        /// no selection, such as while its items are being rebuilt.
        /// </summary>
        private void Cidade_Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Cidade_Picker.SelectedItem != null)
                Cidade_Entry.Text = Cidade_Picker.SelectedItem.ToString();
        }
        #endregion
        #endregion
        #endregion
    }
}
