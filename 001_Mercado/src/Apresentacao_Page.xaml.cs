/*
 * Runs an intro carousel and picks the store branch. On construction it fetches the company's
 * branches from a web service, checking connectivity every 3 seconds while offline. With one
 * branch it shows a start button; with several it shows a tappable list that opens an availability
 * dialog. Accepting that dialog writes the branch into the static Storage and StorageEmpresa
 * classes and pops the page. The branch list must arrive before any tap, because the accept and
 * verify handlers read the branch a tap stores in filial.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Apresentacao_Page : CarouselPage
    {
        /// <summary>
        /// Set to true in the constructor and never reset here; it is static so other pages can
        /// read it.
        /// </summary>
        public static bool IsApresentacaoIniciada;

        /// <summary>
        /// Page count compared against by the back button; it starts at 4 and the constructor sets
        /// it to 2 when a department code exists, which readonly allows there.
        /// </summary>
        private readonly int QUANTIDADE_ABAS = 4;
        /// <summary>
        /// Branch chosen in the list; null until a tap, then read by the accept and verify
        /// handlers.
        /// </summary>
        private EntidadeFilialCompleto filial { get; set; }
        /// <summary>
        /// The first instance only builds the request URL; each fetch replaces it with a new
        /// instance that sends the request.
        /// </summary>
        BaseServer http = new BaseServer();

        public Apresentacao_Page()
        {
            InitializeComponent();
            Filiais_ListView.ItemTemplate = CriarTemplateFiliais();

            NavigationPage.SetHasNavigationBar(this, false);

            // The request posts IdEmpresaPrincipal, so the current company id is copied before the
            // fetch starts. SetFilialInStorage later overwrites StorageEmpresa.IdEmpresa with the
            // chosen branch's company.
            Storage.IdEmpresaPrincipal = StorageEmpresa.IdEmpresa;
            IsApresentacaoIniciada = true;

            if (CrossConnectivity.Current.IsConnected)
            {
                RecuperaFiliais_Server();                
            }
            else
            {                
                // Offline polling: returning false stops the timer once a fetch starts, and
                // returning true keeps it running, so the no-connection alert repeats every 3
                // seconds until the device connects.
                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        RecuperaFiliais_Server();

                        return false;
                    }

                    GetMensagemSemInternet();

                    return true;
                });
            }

            // The loop runs twice because QUANTIDADE_ABAS is already 2, and each pass removes
            // whatever page currently sits at index 2. For example, pages at indices 0 to 3 drop
            // to 0 and 1.
            if (Storage.CodigoDepartamento > 0)
            {
                QUANTIDADE_ABAS = 2;

                for (int cont = 0; cont < QUANTIDADE_ABAS; cont++)
                {
                    Children.RemoveAt(2);
                }
            }
        }

        /// <summary>
        /// Called only when several branches are listed; on iOS it shows the navigation bar with a
        /// title but without a back button.
        /// </summary>
        private void ManagerFiliaisIniOS()
        {
            if (GetIsiOSPlataforma())
            {
                Title = "Seja muito Bem-Vindo(a)";

                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetHasNavigationBar(this, true);
            }
        }

        async void GetMensagemSemInternet()
        {
            await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        private bool GetIsiOSPlataforma()
        {
            return Device.RuntimePlatform == Device.iOS;
        }

        /// <summary>
        /// Marks a new order and ends the intro, asks the main page to rerun its initialization
        /// when it exists, then pops this page. The back button and the accept button also call it
        /// with null arguments.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            Pedido_Info_Page.IsNewPedido = true;
            Storage.IsApresentacao = false;

            if (MainPage.main != null)
            {
                MainPage.main.ManagerInicializacao();
            }

            await Navigation.PopAsync(true);
        }

        /// <summary>
        /// Uses CurrentPage.TabIndex + 1 as an index into Children, so TabIndex 0 moves to
        /// Children[1]. An index outside Children throws, and the catch turns that into an alert
        /// asking the user to swipe.
        /// </summary>
        void NextPage_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                Mensagem_Dialog_Grid.IsVisible = false;
                CurrentPage = Children[CurrentPage.TabIndex + 1];
            }
            catch (Exception)
            {
                DisplayAlert(StorageEmpresa.NomeLoja, "Deslize para ir para a próxima página.", "Ok");
            }
        }

        /// <summary>
        /// When TabIndex equals QUANTIDADE_ABAS the intro finishes and default back handling runs.
        /// Otherwise the press advances one page, and returning true consumes it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage.TabIndex == QUANTIDADE_ABAS)
            {
                Button_Clicked(null, null);

                return base.OnBackButtonPressed();
            }
            else
            {
                NextPage_TapGestureRecognizer_Tapped(null, null);

                return true;
            }
        }

        private void RecuperaFiliais_Server()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // The thread only posts its work to the main thread, so building and starting the
                // request runs on the UI thread while the upload itself is asynchronous.
                Thread thRecuperaFiliais = new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string webServiceUrl = http.GetUrl("Empresa.svc/getFiliaisDaEmmpresa");
                            // The POST body carries the principal company id under the key
                            // codEmpresa.
                            string parameters = JsonManager.PostSerialize("codEmpresa", Storage.IdEmpresaPrincipal, typeof(Int32));

                            http = new BaseServer();
                            http.CreateWebClientPOST();
                            http.proxy.UploadStringAsync(new Uri(webServiceUrl), "POST", parameters);
                            // The reply is handled by Proxy_UploadStringCompleted.
                            http.proxy.UploadStringCompleted += new UploadStringCompletedEventHandler(Proxy_UploadStringCompleted);
                        }
                        catch (Exception) { DisplayAlert("Atenção", "Não foi possível carregar as filiais.", "Ok"); }
                    });
                });

                thRecuperaFiliais.Start();
            }
            else
            {
                GetMensagemSemInternet();
            }
        }

        /// <summary>
        /// Parses the "result" list. A count of 1 hides the list and stores that branch's delivery
        /// settings at once, since no tap will follow. A count above 1 fills the list, and 0 only
        /// clears IsFilials. A null list changes nothing, and any exception shows an alert,
        /// including the one e.Result throws when the request failed.
        /// </summary>
        void Proxy_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            Thread threadFiliaisLoja = new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        List<EntidadeFilialCompleto> lstFiliais = JsonManager.DeserializeObject<List<EntidadeFilialCompleto>>(e.Result, "result") as List<EntidadeFilialCompleto>;

                        if (lstFiliais != null)
                        {
                            if (lstFiliais.Count == 1)
                            {
                                Storage.IsFilials = false;

                                Filiais_Grid.IsVisible = false;
                                Comecar_Button.IsVisible = true;

                                SetControleEntregaRetirada_LimiteEntrega_Storage(lstFiliais[0]);
                            }
                            else if (lstFiliais.Count > 1)
                            {
                                Storage.IsFilials = true;

                                Comecar_Button.IsVisible = false;

                                Filiais_Grid.IsVisible = true;
                                Filiais_ListView.ItemsSource = lstFiliais;

                                ManagerFiliaisIniOS();
                            }
                            else
                            {
                                Storage.IsFilials = false;
                            }

                            // The side menu is refreshed after IsFilials is set, so it sees the
                            // new value.
                            if (CategoriasMasterDetailPageMaster.menuLateral != null)
                            {
                                CategoriasMasterDetailPageMaster.menuLateral.ManagerExistenciaFiliais();
                            }
                        }
                    }
                    catch (Exception) { DisplayAlert("Atenção", "Não foi possível carregar as filias da loja.", "Ok"); }
                });
            });

            threadFiliaisLoja.Start();
        }

        /// <summary>
        /// Maps delivery and pickup flags to a code: both give 0, delivery only gives 1, pickup
        /// only gives 2. When neither flag is set, the previous code stays.
        /// </summary>
        void SetControleEntregaRetirada_LimiteEntrega_Storage(EntidadeFilialCompleto filialSelecionada)
        {
            if (filialSelecionada.IsEntrega && filialSelecionada.IsRetirada)
            {
                Storage.ControlaEntregaRetirada = 0;
            }
            else if (filialSelecionada.IsEntrega && !filialSelecionada.IsRetirada)
            {
                Storage.ControlaEntregaRetirada = 1;
            }
            else if (!filialSelecionada.IsEntrega && filialSelecionada.IsRetirada)
            {
                Storage.ControlaEntregaRetirada = 2;
            }

            Storage.IsLimiteEntregaPorRegiao = filialSelecionada.IsControlaDistanciEntregaEndereco;
        }

        /// <summary>
        /// Fills and opens the dialog for the tapped branch: available services get the default
        /// color and unavailable ones gray. The distance note appears only when the branch limits
        /// delivery by address.
        /// </summary>
        void MensagemSobreDisponibilidadeEntregaRetirada(EntidadeFilialCompleto filial)
        {
            NomeLoja_Label.Text = filial.NomeFilial.ToUpper();

            Entrega_Grid.BackgroundColor = filial.IsEntrega ? Stylesheet.DefaultBackgroundColor2 : Color.Gray;
            ValorMinimoEntrega_Label.Text = filial.IsEntrega ? "DISPONÍVEL" : "NÃO DISPONÍVEL";

            Retirada_Grid.BackgroundColor = filial.IsRetirada ? Stylesheet.DefaultBackgroundColor2 : Color.Gray;
            ValorMinimoRetirada_Label.Text = filial.IsRetirada ? "DISPONÍVEL" : "NÃO DISPONÍVEL";

            Msg_InfoDisponibilidade_Grid.IsVisible = filial.IsControlaDistanciEntregaEndereco;
            Msg_InfoDisponibilidade_Button.BackgroundColor = Stylesheet.DefaultBackgroundColor;

            Mensagem_Dialog_Grid.IsVisible = true;
        }

        /// <summary>
        /// Returns three options when delivery distance is limited, otherwise two.
        /// </summary>
        string[] GetButtonsDisplayActionSheet(bool isControlaDistancia)
        {
            return isControlaDistancia ? new string[] { "ACEITAR E COMEÇAR", "VERIFICAR DISPONIBILIDADE", "VOLTAR" }
                                       : new string[] { "ACEITAR E COMEÇAR", "VOLTAR" };
        }

        /// <summary>
        /// Copies the branch into StorageEmpresa and stores its address as JSON. CEP maps to Cep,
        /// Cidade to Localidade and Estado to Uf.
        /// </summary>
        void SetFilialInStorage(EntidadeFilialCompleto filial)
        {
            StorageEmpresa.IdEmpresa = filial.IdEmpresa;
            StorageEmpresa.IdFilial = filial.IdFilial;
            StorageEmpresa.NomeLoja = filial.NomeFilial;
            StorageEmpresa.TelefoneLoja = filial.TelFixo;
            StorageEmpresa.TelefoneCelularLoja = filial.TelCelular;
            StorageEmpresa.SiteUrl = filial.Url;

            Storage.EnderecoEmpresaJson = Endereco.GetJsonStringFromEndereco(new Endereco()
            {
                Id = filial.Endereco.EnderecoId,
                Cep = filial.Endereco.CEP,
                Logradouro = filial.Endereco.Logradouro,
                Numero = filial.Endereco.Numero,
                Bairro = filial.Endereco.Bairro,
                Complemento = filial.Endereco.Complemento,
                Localidade = filial.Endereco.Cidade,
                Uf = filial.Endereco.Estado
            });

            // Refreshes the side menu's store labels with the newly stored values.
            if (CategoriasMasterDetailPageMaster.menuLateral != null)
            {
                CategoriasMasterDetailPageMaster.menuLateral.SetLabelsInfoLoja();                
            }
        }

        async void OpenUrlInfoTaxaEntrega(EntidadeFilialCompleto filial)
        {
            // Trims the branch Url and appends the ids. For example, Url " X " with company 5 and
            // branch 7 gives "X/Home/InfoTaxaEntrega?cE=5&cF=7".
            await Xamarin.Essentials.Launcher.OpenAsync(string.Format("{0}/Home/InfoTaxaEntrega?cE={1}&cF={2}", filial.Url.Trim(), filial.IdEmpresa, filial.IdFilial));
        }

        private void Filiais_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only branch items are accepted; anything else shows an alert and leaves filial
            // unchanged.
            if (e.Item is EntidadeFilialCompleto)
            {
                EntidadeFilialCompleto filialTapped = e.Item as EntidadeFilialCompleto;

                if (filialTapped != null) 
                {
                    filial = filialTapped;

                    MensagemSobreDisponibilidadeEntregaRetirada(filialTapped);
                }
            }
            else { DisplayAlert("Atenção", "Não foi possível recuperar a loja selecionada. \nTente novamente mais tarde.", "Ok"); }
        }

        /// <summary>
        /// Uses the branch stored by the last tap and saves its delivery settings and store data.
        /// It then leaves through the same path as the start button.
        /// </summary>
        void AceitarComecar_Button_Clicked(object sender, EventArgs e)
        {
            SetControleEntregaRetirada_LimiteEntrega_Storage(filial);
            SetFilialInStorage(filial);

            Button_Clicked(null, null);
        }

        /// <summary>
        /// Opens the fee page only when a branch has been tapped; otherwise it shows an alert.
        /// </summary>
        void VerificarDisponibilidade_Button_Clicked(object sender, EventArgs e)
        {
            if (filial != null)
            {
                OpenUrlInfoTaxaEntrega(filial);
            }
            else { DisplayAlert("Atenção", "Não foi possível abrir a verificação de disponibilidade. \nTente novamente mais tarde.", "Ok"); }
        }

        /// <summary>
        /// Only closes the dialog; filial keeps the last tapped branch.
        /// </summary>
        void Voltar_Button_Clicked(object sender, EventArgs e)
        {
            Mensagem_Dialog_Grid.IsVisible = false;
        }

        /// <summary>
        /// Same as Voltar: hides the dialog without clearing the selection.
        /// </summary>
        void Close_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Mensagem_Dialog_Grid.IsVisible = false;
        }
    }
}
