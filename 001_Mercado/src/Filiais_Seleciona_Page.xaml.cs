/*
 * Loads the branches of the main company from a web service and lets the user pick one as the
 * active store. The request is sent from the main thread, and its completion handler fills the
 * list, or for a single branch hides the list and stores its delivery rules. Tapping a row keeps
 * that branch in the `filial` field and opens an availability dialog. The dialog's buttons read
 * that field, either to open a fee-information page or to switch stores. Switching stores writes
 * the branch to storage, clears the user and cart data, and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Filiais_Seleciona_Page : ContentPage
    {
        /// <summary>
        /// Set only by tapping a list row; the dialog buttons read it and show an alert while it is
        /// still null.
        /// </summary>
        EntidadeFilialCompleto filial { get; set; }

        /// <summary>
        /// Replaced by a fresh instance before each POST, so the completion handler is attached to
        /// that request's client.
        /// </summary>
        BaseServer http = new BaseServer();

        public Filiais_Seleciona_Page()
        {
            InitializeComponent();

            // The fetch starts from the constructor, so the list begins loading as soon as the
            // page is built.
            RecuperaFiliais_Web();
        }

        void RecuperaFiliais_Web()
        {
            // With no connection, no request is sent and the list and `Storage.IsFilials` stay as
            // they were.
            if (CrossConnectivity.Current.IsConnected)
            {
                // The new thread only posts work back to the main thread, so the progress dialog,
                // the request setup and any alert all run on the UI thread.
                Thread th = new Thread(delegate ()
                {
                    Device.BeginInvokeOnMainThread((Action)delegate
                    {
                        DialogProgress(true);

                        try
                        {
                            string url = http.GetUrl("Empresa.svc/getFiliaisDaEmmpresa");
                            // The body carries the main company's id as an Int32 under the key
                            // "codEmpresa".
                            string json_object = JsonManager.PostSerialize("codEmpresa", Storage.IdEmpresaPrincipal, typeof(Int32));
                            http = new BaseServer();
                            http.CreateWebClientPOST();
                            // The upload is asynchronous; the result arrives later in
                            // `RespostaWeb_RecuperaFiliais`, which also hides the progress dialog.
                            http.proxy.UploadStringAsync(new Uri(url), "POST", json_object);
                            http.proxy.UploadStringCompleted += new System.Net.UploadStringCompletedEventHandler(RespostaWeb_RecuperaFiliais);
                        }
                        catch (Exception)
                        {
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível carregar as filiais.", "Ok");
                        }
                    });
                });
                th.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        void RespostaWeb_RecuperaFiliais(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // Marshals the response handling to the main thread, because the handler touches page
            // controls.
            Thread th = new Thread(delegate ()
            {
                Device.BeginInvokeOnMainThread((Action)delegate
                {
                    try
                    {
                        // Reads the branch list from the "result" member of the response; if
                        // `e.Result` throws because the request failed, the catch block shows an
                        // alert.
                        List<EntidadeFilialCompleto> listFiliais = JsonManager.DeserializeObject<List<EntidadeFilialCompleto>>(e.Result, "result") as List<EntidadeFilialCompleto>;
						if (listFiliais != null)
						{
							// With exactly one branch there is nothing to choose, so its delivery
							// and pickup rules are applied right away and the list stays hidden.
							if (listFiliais.Count == 1)
							{
								Filiais_Grid.IsVisible = false;
								Storage.IsFilials = false;
                                
                                // Verifica se a loja realiza entrega e retidara e seta na storage
                                SetControleEntregaRetirada_LimiteEntrega_Storage(listFiliais[0]);
                            }
							else if (listFiliais.Count > 1)
							{
								// With several branches the list is shown, and the title shows the
								// count, for example "3 Lojas" for three branches.
								Filiais_Grid.IsVisible = true;
								Filiais_ListView.ItemsSource = listFiliais;
								Storage.IsFilials = true;

								Title = listFiliais.Count.ToString() + " Lojas";
							}
						}
						else
						{
							// A null result counts as having no branches to choose from, the same
							// as the single-branch case for `IsFilials`.
							Storage.IsFilials = false;
						}

						//******************************************************************************************
						//Atualiza informações em CategoriasMasterDetailPage.xaml-master
						if (CategoriasMasterDetailPageMaster.menuLateral != null)
						{
							// Lets the side menu update itself from the new `Storage.IsFilials`
							// value, if the menu exists.
							CategoriasMasterDetailPageMaster.menuLateral.ManagerExistenciaFiliais();
						}
                        //******************************************************************************************
                    }
                    catch (Exception)
                    {
                        DialogProgress(false);
                        DisplayAlert("Atenção", "Não foi possível carregar as filiais da loja.", "Ok");
                    }

                    // Runs after both success and failure, so the progress dialog always closes
                    // once a response is handled.
                    DialogProgress(false);
                });
            });
            th.Start();
        }

        /// <summary>
        /// Encodes the branch's services into `Storage.ControlaEntregaRetirada`; for example,
        /// delivery without pickup gives 1.
        /// </summary>
        void SetControleEntregaRetirada_LimiteEntrega_Storage(EntidadeFilialCompleto filialSelecionada)
        {
            // 0 = Entrega e Retirada
            if (filialSelecionada.IsEntrega && filialSelecionada.IsRetirada)
            {
                Storage.ControlaEntregaRetirada = 0;
            }
            // 1 = Somente Entrega
            else if (filialSelecionada.IsEntrega && !filialSelecionada.IsRetirada)
            {
                Storage.ControlaEntregaRetirada = 1;
            }
            // 2 = Somente Retirada
            else if (!filialSelecionada.IsEntrega && filialSelecionada.IsRetirada)
            {
                Storage.ControlaEntregaRetirada = 2;
            }

            // Always copied, even when neither service is offered; in that case the
            // delivery/pickup code above keeps its earlier value.
            Storage.IsLimiteEntregaPorRegiao = filialSelecionada.IsControlaDistanciEntregaEndereco;
        }

        void MensagemSobreDisponibilidadeEntregaRetirada(EntidadeFilialCompleto filial)
        {
            // Fills the availability dialog for the tapped branch without changing any storage, so
            // the user can still back out.
            NomeLoja_Label.Text = filial.NomeFilial.ToUpper();

            Entrega_Grid.BackgroundColor = filial.IsEntrega ? Stylesheet.DefaultBackgroundColor2 : Color.Gray;
            ValorMinimoEntrega_Label.Text = (filial.IsEntrega) ? "DISPONÍVEL" : "NÃO DISPONÍVEL";

            Retirada_Grid.BackgroundColor = filial.IsRetirada ? Stylesheet.DefaultBackgroundColor2 : Color.Gray;
            ValorMinimoRetirada_Label.Text = (filial.IsRetirada) ? "DISPONÍVEL" : "NÃO DISPONÍVEL";

            // The "check availability" message is shown only for branches that limit delivery by
            // address distance.
            Msg_InfoDisponibilidade_Grid.IsVisible = filial.IsControlaDistanciEntregaEndereco;
            Msg_InfoDisponibilidade_Button.BackgroundColor = Stylesheet.DefaultBackgroundColor;

            Mensagem_Dialog_Grid.IsVisible = true;
        }

        /// <summary>
        /// Builds the fee-info address from the branch's trimmed site URL plus its ids; for
        /// example, company 5 and branch 12 give "/Home/InfoTaxaEntrega?cE=5&amp;cF=12" after the
        /// URL.
        /// </summary>
        async void OpenUrlInfoTaxaEntrega(EntidadeFilialCompleto filial)
        {
            try
            {
                await Launcher.OpenAsync($"{filial.Url.Trim()}/Home/InfoTaxaEntrega?cE={filial.IdEmpresa}&cF={filial.IdFilial}");
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível abrir a página neste momento.\n\nTente novamente mais tarde.", "OK");
            }
        }

        /// <summary>
        /// Makes the branch the app's current store and saves its address as JSON in the shape of
        /// the app's `Endereco` type.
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

            //******************************************************************************************
            //Atualiza informações em CategoriasMasterDetailPage.xaml-master
            if (CategoriasMasterDetailPageMaster.menuLateral != null)
            {
                // Refreshes the side menu's store labels so they show the branch just saved.
                CategoriasMasterDetailPageMaster.menuLateral.SetLabelsInfoLoja();
            }
            //******************************************************************************************
        }

        #region EVENTS
        void Filiais_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is EntidadeFilialCompleto)
            {
                EntidadeFilialCompleto filial = e.Item as EntidadeFilialCompleto;

                if (filial != null)
                {
                    // Keeps the tapped branch for the dialog buttons that act on it later.
                    this.filial = filial;
                    MensagemSobreDisponibilidadeEntregaRetirada(filial);
                }
            }
            else
            {
                DisplayAlert("Atenção", "Não foi possível recuperar a loja selecionada. \nTente novamente mais tarde.", "Ok");
            }
        }

        /// <summary>
        /// Shows or hides the overlay and its spinner together.
        /// </summary>
        public void DialogProgress(bool status)
        {
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }

        void VerificarDisponibilidade_Button_Clicked(object sender, EventArgs e)
        {
            if (filial != null)
            {
                OpenUrlInfoTaxaEntrega(filial);
            }
            else
            {
                DisplayAlert("Atenção", "Não foi possível abrir a verificação de disponibilidade. \nTente novamente mais tarde.", "Ok");
            }
        }

        void Voltar_Button_Clicked(object sender, EventArgs e)
        {
            // Closes the dialog but keeps `filial`, so reopening it or confirming later still uses
            // the last tapped branch.
            Mensagem_Dialog_Grid.IsVisible = false;
        }

        void Close_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Mensagem_Dialog_Grid.IsVisible = false;
        }

        /// <summary>
        /// The store is switched only after the user confirms and the device has been unregistered
        /// from push; otherwise nothing in storage changes.
        /// </summary>
        async void AceitarComecar_Button_Clicked(object sender, EventArgs e)
        {
            if (filial != null)
            {
                bool value = await DisplayAlert("Deseja trocar de loja?", "Os produtos do carrinho de compras serão perdidos. \n\nTrocando de loja será preciso realizar um novo cadastro caso não tenha um cadastro na loja selecionada.", "Sim", "Não");

                if (value)
                {
                    // If unregistering fails, the previous store and user data stay in place and
                    // an alert is shown.
                    var isDesconectado = new GerenciaUsuarioOneSignal().DesconectaDisposivoPush();

					if (isDesconectado)
					{
						// Verifica se a loja realiza entrega e retidara e seta na storage
						SetControleEntregaRetirada_LimiteEntrega_Storage(filial);

						SetFilialInStorage(filial);

						// Marks the next order as new, since the cart and user belong to the
						// previous store.
						Pedido_Info_Page.IsNewPedido = true;

						#region Reseta informacoes do cliente
						// Clearing the user id and cart id forces a new login and a new cart for
						// the chosen store.
						StorageUsuario.UserID = "";

						StoragePedido.IdCarrinho = 0;
						//Reseta referencia de aceite de cidades
						StorageUsuario.AceiteCidadesEntregaOuRetiradaEmLoja = false;
						// Restarts the cart managers so they begin empty under the new store.
						ManagerCarrinho.StartProdutosAddsCarrinho();
						ManagerControlsCarrinho.Start();
						#endregion

						// Returns to the previous page only after all storage has been updated.
						await Navigation.PopAsync(true);
					}
					else
					{
                        await DisplayAlert("Atenção", "Não foi possível trocar de filial no momento. Por favor, tente novamente mais tarde.", "Ok");
					}
                }
            }
            else
            {
                await DisplayAlert("Atenção", "Não foi possível recuperar a loja selecionada. \nTente novamente mais tarde.", "Ok");
            }
        }
        #endregion
    }
}
