/*
 * Runs the shopping cart screen: it lists the cart's products, drives a product dialog for
 * removing an item, updating a quantity or toggling a favorite, and fetches delivery and pickup
 * minimum values. The constructor queues setup onto the UI thread. That setup either restores the
 * cart from the server and merges it into the shared ManagerCarrinho.produtoViewModel_Carrinho, or
 * binds that shared view model directly. Each remote call follows the same pattern: check
 * connectivity, show the progress dialog, build the URL with http.GetUrl, start an async download
 * or upload, then parse the "result" field in a completion handler that updates the UI and hides
 * the progress dialog. The remove, update, summary and favorite handlers all read and change the
 * produto field, so it must hold the dialog's product before any of them is triggered.
 */
using Mercado.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Mercado.ViewModels;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarrinhoCompras_Page : ContentPage
    {
        public static bool IsCarrinho;
        /// <summary>
        /// Set from the minimum-values response and held statically, so every instance of this page
        /// sees the latest value; it is 0 when that response parses to null.
        /// </summary>
        public static decimal TaxaConvenienciaRetirada;

        /// <summary>
        /// Per-city minimum purchase list taken from the same response as TaxaConvenienciaRetirada;
        /// it is null when the response parses to null.
        /// </summary>
        public static List<EntidadeValorMinimiCompraCidadeEntrega> ValorMinimiCompraCidadeEntrega;
        /// <summary>
        /// Product the dialog is acting on. The remove, update, favorite and product-summary
        /// handlers read it and write to it.
        /// </summary>
        private Mercado.Models.Produto produto { get; set; }
        /// <summary>
        /// Null until CreateObjets assigns it the shared cart view model; IsManagerCarrinhoVazio
        /// does nothing while it is null.
        /// </summary>
        private Mercado.ViewModels.Produto_ViewModel produtoViewModel { get; set; }

        /// <summary>
        /// Request wrapper. GET calls reuse this instance, while each POST path replaces it with a
        /// new BaseServer before sending.
        /// </summary>
        private BaseServer http = new BaseServer();

        /// <summary>
        /// Last parsed minimum-values response; null before that request completes or when FromJson
        /// returns null.
        /// </summary>
        private EntidadeValorMinimoEntregaRetirada valoresMinimo;

        private decimal TotalPedido;
        private EntidadeEndereco EnderecoSelecionado; //utilziado caso para casos de o cliente esteja entregando em uma cidade que possue mais de 1 valor mínimo de acordo com as cidades endereços selecionados

        /// <summary>
        /// Builds the XAML and the row template inline, then starts a thread whose only work is to
        /// queue the rest of setup onto the UI thread, so image sizing, tap handlers and cart
        /// loading are not run inline in the constructor.
        /// </summary>
        public CarrinhoCompras_Page()
        {
            InitializeComponent();
            Carrinho_ListView.ItemTemplate = new DataTemplate(new ItemCarrinhoTemplate().LoadDataTemplate);
            
            DeletaProduto_Dialog_Image.IsVisible = true;

            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Sizes the dialog's product photo together with the club image through
                    // ImagemDialogo.
                    ImagemDialogo.AtualizarTamanhoImagem(FotoProduto_Dialog_image, Foto_Clube_Image);

                    this.SetEventLabels();

                    // Loading assigns produtoViewModel; CreateObjets then switches the empty-cart panel.
                    this.GerenciaCarregarProdutosCarrinhoDoServidor();

                    // Runs after the cart load has been started, so the club image request does
                    // not delay binding of the local cart.
                    this.GerenciaCarregamentoImagemClube();
                });

            }).Start();
        }

        /// <summary>
        /// Sets the club image source only when the company club is active; otherwise the image
        /// keeps its current source.
        /// </summary>
        private void GerenciaCarregamentoImagemClube()
        {
            if(Storage.IsClubeDaEmpresaAtivo)
            {
                Foto_Clube_Image.Source = ImagemDialogo.GetUriImageSourceClube("site");
            }
        }

        /// <summary>
        /// Picks between restoring the cart from the server and showing the local cart. The server
        /// path needs both an active club and CadastroCliente_Page.IsUsuarioAtualizado; the flag is
        /// cleared first, so a second visit does not restore again until it is set again. Example:
        /// club active and flag true gives flag false, StartProdutosAddsCarrinho, then the GET;
        /// with either condition false the view model is bound and the total shown at once.
        /// </summary>
        private void GerenciaCarregarProdutosCarrinhoDoServidor()
        {
            if (Storage.IsClubeDaEmpresaAtivo && CadastroCliente_Page.IsUsuarioAtualizado)
            {
                CadastroCliente_Page.IsUsuarioAtualizado = false;
                ManagerCarrinho.StartProdutosAddsCarrinho();
                // On this path binding and the total are done in
                // RecuperaProdutosCarrinho_DownloadStringCompleted once the response arrives.
                this.RecuperaProdutosCarrinho_Server();
            }
            else
            {
                this.CreateObjets();
                this.SetTotalLabel();
            }
        }

        /// <summary>
        /// Insere os produtos salvos no servidor no carrinho de compras do aplicativo.
        /// </summary>
        /// <param name="entidadeProdutos"></param>
        private void CastEndAddCarrinho(ObservableCollection<EntidadeProdutoCarrinho> entidadeProdutos)
        {
            // Turns each server entry into a Models.Produto and appends it to the shared cart.
            foreach (EntidadeProdutoCarrinho entidadeProdutoCarrinho in entidadeProdutos)
            {
                Models.Produto model = null;

                // TipoUnidade 1 becomes a unit item ("un"); the casts to int drop any fraction, so
                // a Quantidade of 2.7 becomes 2.
                if (entidadeProdutoCarrinho.TipoUnidade == 1)
                {
                    model = new Models.Produto("un", (int)entidadeProdutoCarrinho.Quantidade,
                        1, false)
                    {
                        GramagemPadrao = (int)entidadeProdutoCarrinho.GramagemPadrao,
                        QuantPorCliente = (int)entidadeProdutoCarrinho.QuantPorCliente
                    };
                }
                else if (entidadeProdutoCarrinho.TipoUnidade == 2)
                {
                    // TipoUnidade 2 becomes a weighed item: server values are multiplied by 1000
                    // and truncated into grams. Example: Quantidade 0.75 gives 750, GramagemPadrao
                    // 0.5 gives 500 and QuantPorCliente 3 gives 3000.
                    model = new Models.Produto("g",
                        (int)(entidadeProdutoCarrinho.Quantidade * 1000),
                        (int)(entidadeProdutoCarrinho.GramagemPadrao * 1000), true)
                    {
                        GramagemPadrao = (int)(entidadeProdutoCarrinho.GramagemPadrao * 1000),
                        QuantPorCliente = (int)(entidadeProdutoCarrinho.QuantPorCliente * 1000)
                    };
                }

                // Any other TipoUnidade leaves model null, so the entry is skipped and never
                // reaches the cart.
                if (model == null)
                {
                    continue;
                }

                // Id and IdProdutoGenerico both receive the generic product id, while
                // IdProdEmpresa holds the company-specific id that the favorite calls use later.
                model.Id = entidadeProdutoCarrinho.IdProdutoGenerico;
                model.IdProdutoGenerico = entidadeProdutoCarrinho.IdProdutoGenerico;
                model.IdProdEmpresa = entidadeProdutoCarrinho.IdProdutoEmpresa;
                model.UrlFoto = entidadeProdutoCarrinho.UrlImagem;
                model.NomeProduto = entidadeProdutoCarrinho.NomeProduto;
                model.Descricao = entidadeProdutoCarrinho.DescricaoProduto;
                model.Preco = entidadeProdutoCarrinho.PrecoProduto;
                model.PrecoAntigo = entidadeProdutoCarrinho.PrecoRiscado;
                model.PrecoClube = entidadeProdutoCarrinho.PrecoClube;
                model.PrecoAtacado = entidadeProdutoCarrinho.PrecoAtacado;
                model.Estoque = entidadeProdutoCarrinho.Estoque;
                model.IsOferta = entidadeProdutoCarrinho.IsOferta;
                model.IsClube = entidadeProdutoCarrinho.IsClube;
                model.IsAtacado = entidadeProdutoCarrinho.IsAtacado;
                model.QuantidadeAtacado = entidadeProdutoCarrinho.QuantidadeAtacado;
                model.Obs = entidadeProdutoCarrinho.Observacao;
                // Restored items start unmarked as favorites whatever the server entry holds.
                model.IsFavorito = false;

                if (model != null)
                {
                    // Appends to the shared view model only; the caller then runs CreateObjets to
                    // recompute values and rebind the list.
                    ManagerCarrinho.produtoViewModel_Carrinho.Produtos.Add(model);
                }
            }
        }

        /// <summary>
        /// Hides the delivery/pickup dialog every time the page appears, so it does not come back
        /// open from a previous visit.
        /// </summary>
        protected override void OnAppearing()
        {
            this.Dialog_Retirada_Entrega.IsVisible = false;
            base.OnAppearing();
        }

        /// <summary>
        /// Gerencia o Background Color da primeira barra de informações.
        /// </summary>
        private void ManagerColorBarraInformacaoes()
        {
            // Queues the color change onto the UI thread. An exception while reading or applying
            // the color is swallowed, and the bar keeps its previous color.
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        BarraInformacaoes_Grid.BackgroundColor = Storage.GetDefaultBackgroundCor1ou2();
                    }
                    catch (Exception ex)
                    {

                    }
                });

            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Cria os objetos para serem manipulados.
        /// </summary>
        private void CreateObjets()
        {
            // The page works on the shared cart view model itself. UptadeValues is called on it
            // before each rebind.
            produtoViewModel = ManagerCarrinho.produtoViewModel_Carrinho;
            produtoViewModel.UptadeValues();

            //o truque para forçar que o evento que percorre os dados e gera as childs do list_view com as rows
            //limpo o source da minha listview e adiciono o loadItens.
            //tenho que fazer isso porque caso contrário a função dele ficar sendo chamada várias vezes não irei perder os valores obtidos da web
            Carrinho_ListView.ItemsSource = null;
            Carrinho_ListView.ItemsSource = produtoViewModel.Produtos;
            // The empty-cart panel is re-evaluated after each rebind from the current product
            // count.
            this.IsManagerCarrinhoVazio();
        }

        /// <summary>
        /// Define os eventos do lables.
        /// </summary>
        private void SetEventLabels()
        {
            // Recognizers are appended to the dialog images, so this must run once per page; in
            // this class only the constructor calls it.
            BackButtom_Dialog_Image.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    EscondeDialog_OnImageClicked();
                })
            });

            FavoritoProduto_Dialog_Image.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    FavoritoProduto_OnImageClicked();
                })
            });

            DeletaProduto_Dialog_Image.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    RemoveProduto_OnImageClicked();
                })
            });

            //para esta empresa não apresenta a opção de retirada, porque ela não disponibiliza
            if (StorageEmpresa.IdEmpresa == 98)
            {
                Retirada_Button.IsVisible = false;
            }
        }

        /// <summary>
        /// Recupera os produtos salvos no banco de dados da web para reinserir no carrinho caso a adição de produtos ao carrinho esteja desativada.
        /// </summary>
        private void RecuperaProdutosCarrinho_Server()
        {
            // Offline it returns without a request or a message. Online it shows progress and asks
            // for the products of StoragePedido.IdCarrinho together with Storage.Difuso;
            // RecuperaProdutosCarrinho_DownloadStringCompleted handles the reply.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DialogProgress(true);

                        try
                        {
                            string requestUrl = http.GetUrl($"Carrinho.svc/getProdutosCarrinhoDisufo?codPedido={StoragePedido.IdCarrinho}&Difuso={Storage.Difuso}");

                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(requestUrl));
                            http.proxy.DownloadStringCompleted += RecuperaProdutosCarrinho_DownloadStringCompleted;

                        }
                        catch (Exception ex)
                        {
                            // Only a failure while starting the request hides progress here; after
                            // a successful start the completion handler hides it.
                            this.DialogProgress(false);
                        }

                    });
                })
                { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Parses and updates on the UI thread. A request error surfaces when e.Result is read and
        /// lands in the catch with an alert, leaving the cart untouched; progress is hidden at the
        /// end in either case.
        /// </summary>
        private void RecuperaProdutosCarrinho_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        ObservableCollection<EntidadeProdutoCarrinho> entidadeProdutos = JsonManager.DeserializeObject<ObservableCollection<EntidadeProdutoCarrinho>>(e.Result, "result") as ObservableCollection<EntidadeProdutoCarrinho>;

                        if (entidadeProdutos != null)
                        {
                            // Restored items are appended to the shared cart, then CreateObjets
                            // binds it and SetTotalLabel refreshes the total.
                            this.CastEndAddCarrinho(entidadeProdutos);
                            this.CreateObjets();
                            this.SetTotalLabel();
                        }
                        else
                        {
                            // A null list clears the stored cart id to 0, and the page is not
                            // rebound.
                            StoragePedido.IdCarrinho = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar os produtos do carrinho de compras.", "Ok");

                    }

                    this.DialogProgress(false);
                });
            }).Start();
        }

        /// <summary>
        /// POSTs the DCProdutoPedido under the key "produtoPedido". Nothing local changes here; the
        /// item leaves the cart only when the server answers true, in
        /// RemoveProdutoCarrinho_UploadStringCompleted.
        /// </summary>
        private void RemoverProdutoCarrinho(DCProdutoPedido produtoPedido)
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                this.DialogProgress(true);

                try
                {
                    string upLoadUrl = http.GetUrl("Carrinho.svc/RemoverProdutoCarrinho");

                    string value = JsonManager.PostSerialize("produtoPedido", produtoPedido, typeof(DCProdutoPedido));

                    // GetUrl above ran on the previous instance; the upload itself goes through
                    // this new BaseServer.
                    http = new BaseServer();
                    http.CreateWebClientPOST();

                    http.proxy.UploadStringAsync(new Uri(upLoadUrl), "POST", value);
                    http.proxy.UploadStringCompleted += RemoveProdutoCarrinho_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    this.DialogProgress(false);

                    DisplayAlert("Atenção", "Não foi possível remover o produto do carrinho de compras.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// On a true result, it zeroes the quantity, removes the product through RemoveCommand,
        /// rebinds, clears the note entry, closes the dialog and refreshes the total and empty-cart
        /// panel. On false or an exception it only alerts. Progress is hidden in every case.
        /// </summary>
        private void RemoveProdutoCarrinho_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                bool result = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");

                if (result == true)
                {
                    produto.Qtd = 0;
                    produtoViewModel.RemoveCommand.Execute(produto);
                    this.CreateObjets();
                    Obs_Entry_Dialog.Text = string.Empty;
                    this.ShowDialogProduto(false);

                    this.SetTotalLabel();

                    this.IsManagerCarrinhoVazio();
                }
                else
                {
                    DisplayAlert("Atenção", "Não foi possível remover o produto do carrinho de compras.", "Ok");
                }

            }
            catch (Exception ex)
            {
                DisplayAlert("Atenção", "Não foi possível remover o produto do carrinho de compras.", "Ok");
            }

            this.DialogProgress(false);
        }

        /// <summary>
        /// A count of 0 hides Main_Grid and shows Dialog_SemProdutosCarrinho_Grid; any other count
        /// does the reverse. While produtoViewModel is null, both grids keep their visibility.
        /// </summary>
        private void IsManagerCarrinhoVazio()
        {
            if (produtoViewModel != null)
            {
                if (produtoViewModel.GetQuantidadeProdutos() == 0)
                {
                    Main_Grid.IsVisible = false;
                    Dialog_SemProdutosCarrinho_Grid.IsVisible = true;
                }
                else
                {
                    Dialog_SemProdutosCarrinho_Grid.IsVisible = false;
                    Main_Grid.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Same request pattern as removal, posted to AtualizaQuantidadeCarrinho; the handler reads
        /// produto, so it must be the product whose quantity was changed.
        /// </summary>
        private void AtualizaProdutoCarrinho(DCProdutoPedido produtoPedido)
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                this.DialogProgress(true);

                try
                {
                    string upLoadUrl = http.GetUrl("Carrinho.svc/AtualizaQuantidadeCarrinho");

                    string value = JsonManager.PostSerialize("produtoPedido", produtoPedido, typeof(DCProdutoPedido));

                    http = new BaseServer();
                    http.CreateWebClientPOST();

                    http.proxy.UploadStringAsync(new Uri(upLoadUrl), "POST", value);
                    http.proxy.UploadStringCompleted += AtualizaProdutoCarrinho_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    this.DialogProgress(false);

                    DisplayAlert("Atenção", "Não foi possível atualizar o produto.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void AtualizaProdutoCarrinho_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                bool result = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");

                if (result == true)
                {
                    // Qtd_Anterior is moved up to Qtd only after the server confirms, so after a
                    // failure it still holds the last confirmed quantity.
                    produto.Qtd_Anterior = produto.Qtd;
                    this.CreateObjets();
                    this.SetTotalLabel();
                    this.ShowDialogProduto(false);
                }
                else
                {
                    DisplayAlert("Atenção", "Não foi possível atualizar o produto.", "Ok");
                }

            }
            catch (Exception ex)
            {
                DisplayAlert("Atenção", "Não foi possível atualizar o produto.", "Ok");
            }

            this.DialogProgress(false);
        }

        /// <summary>
        /// recupera o valor mínimo entrega retirada da filial emitente do produto selecionado.
        /// </summary>
        public void RecuperaValoresMinimosEntregaRetirada()
        {
            // Asks for the minimum values for the current company, branch and user. The handler
            // fills the static fee and city list and may select the main address.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                this.DialogProgress(true);

                try
                {
                    string requestUrl = http.GetUrl($"Empresa.svc/getValorMinimoEntregaRetiradaCidadesAsync?codEmpresa={StorageEmpresa.IdEmpresa}&codFilial={StorageEmpresa.IdFilial}&codPessoa={StorageUsuario.UserID}");

                    http.CreateWebClientGET();
                    http.proxy.DownloadStringAsync(new Uri(requestUrl));
                    http.proxy.DownloadStringCompleted += RecuperaValoresMinimosEntregaRetirada_DownloadStringCompleted;
                }
                catch (Exception ex)
                {
                    this.DialogProgress(false);

                    DisplayAlert("Atenção", "Não foi possível recuperar os valores para gerenciar a entraga e retirada.\n\nTente novamente mais tarde.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Unlike the other handlers, parsing runs on the worker thread, and only the address
        /// update is queued onto the UI thread.
        /// </summary>
        private void RecuperaValoresMinimosEntregaRetirada_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                try
                {
                    // When Cancelled is true nothing is parsed; the static values keep whatever
                    // they held before, and only progress is hidden.
                    if (e.Cancelled == false)
                    {
                        valoresMinimo = EntidadeValorMinimoEntregaRetirada.FromJson(e.Result);

                        // A null parse falls back to a fee of 0 and a null city list rather than
                        // throwing here.
                        TaxaConvenienciaRetirada = valoresMinimo == null ? 0 : valoresMinimo.TaxaConvenienciaRetirada;
                        ValorMinimiCompraCidadeEntrega = valoresMinimo == null ? default(List<EntidadeValorMinimiCompraCidadeEntrega>) : valoresMinimo.ValoresMinimiCompraCidadeEntrega;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            GerenciarVisibilidadeEnderecoPrincipalParaVariasCidadesEntrega();
                        });
                    }
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar os valores para gerenciar a entraga e retirada.\n\nTente novamente mais tarde.", "Ok");
                    });
                }

                this.DialogProgress(false);

            }).Start();
        }

        /// <summary>
        /// Fetches the short record for a generic product in the current company. Offline it
        /// returns silently, and errors while starting the request are swallowed; the completion
        /// handler calls DialogProgress(false).
        /// </summary>
        public void GetProdutoresumido(long idProdutoGenerico)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string requestUrl = http.GetUrl($"Produtos.svc/getProdutoResumido?codProdGenerico={idProdutoGenerico}&codEmpresa={StorageEmpresa.IdEmpresa}");

                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(requestUrl));
                            http.proxy.DownloadStringCompleted += GetProdutoresumido_DownloadStringCompleted;
                        }
                        catch (Exception ex)
                        {

                        }
                    });

                })
                { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Stores the company product id on produto, which GetProdutoFavoritoDC needs later. The
        /// description label appears only when the server description differs from the product
        /// name, ignoring case and surrounding spaces.
        /// </summary>
        private void GetProdutoresumido_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        EntidadeProdutoResumido result = JsonManager.DeserializeObject<EntidadeProdutoResumido>(e.Result, "result") as EntidadeProdutoResumido;

                        if (result != null)
                        {
                            produto.IdProdEmpresa = result.IdProdutoEmpresa;

                            Descricao_Dialog_Label.IsVisible = false;

                            // Example: the name "Arroz 5kg" against the description " ARROZ 5KG "
                            // keeps the label hidden; against "Arroz Tipo 1 5kg" it shows the
                            // description.
                            if (result.DescricaoProduto != null && produto.NomeProduto.ToUpper().Trim() != result.DescricaoProduto.ToUpper().Trim())
                            {
                                Descricao_Dialog_Label.IsVisible = true;
                                Descricao_Dialog_Label.Text = result.DescricaoProduto;
                            }
                        }
                        else
                        {
                            DisplayAlert(StorageEmpresa.NomeLoja, $"Ainda não foi cadastrado as definições de entrega e retirada em loja.\n\nPor favor, entre em contato pelo telefone: {StorageEmpresa.TelefoneLoja} para maiores informações.", "Ok");
                        }
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar os valores para gerenciar a entraga e retirada.\n\nTente novamente mais tarde.", "Ok");
                    }

                });

                this.DialogProgress(false);

            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Builds the favorite request from the user id and the dialog product's company id.
        /// int.Parse throws if UserID is not numeric, and IdProdEmpresa is cast to int, so it must
        /// fit in that range.
        /// </summary>
        private DCProdutoFavorito GetProdutoFavoritoDC()
        {
            return new DCProdutoFavorito()
            {
                IdUsuario = int.Parse(StorageUsuario.UserID),
                IdProdutoEmpresa = (int)produto.IdProdEmpresa
            };
        }

        private async void FavoritoProduto_OnImageClicked()
        {
            // Offline it only alerts. Online, a favorite product is removed after a yes/no prompt,
            // while a non-favorite is sent to the server and flipped locally at once, before any
            // reply.
            if (CrossConnectivity.Current.IsConnected)
            {
                if (StorageUsuario.UserID == "")
                {//se for anonimo obriga o cara a se cadastrar
                    GerenciaUsuarioToSendPage();
                }
                else
                {
                    if (produto.IsFavorito)
                    {//remove de seus favoritos apenas com mensagem de sim/não
                        RemoverFavoritosOnAlertYesNoClicked();
                    }
                    else
                    {//adicionar ao favorito sem msg de confirm
                        AdicionarFavoritos_Server(this.GetProdutoFavoritoDC());

                        // If the server later refuses or fails,
                        // AdicionarFavoritos_UploadStringCompleted undoes this through
                        // RevertFavoritoErroSetDesmarcado.
                        produto.IsFavorito = !produto.IsFavorito;
                        this.SetIconFavorito();
                    }
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private async void RemoverFavoritosOnAlertYesNoClicked()
        {
            // Only "Sim" flips the flag, updates the icon and sends the removal; "Não" leaves the
            // product and the icon unchanged.
            if (await DisplayAlert("Remover produto", $"Deseja Remover o produto {produto.NomeProduto} da sua lista de favoritos?", "Sim", "Não"))
            {
                produto.IsFavorito = !produto.IsFavorito;
                this.SetIconFavorito();

                this.RemoverFavoritos_Server(this.GetProdutoFavoritoDC());
            }
        }

        private async void SetIconFavorito()
        {
            // Picks the marked or unmarked icon from produto.IsFavorito. Offline it only alerts,
            // and the icon stays as it was.
            if (CrossConnectivity.Current.IsConnected)
            {
                if (produto.IsFavorito)
                {
                    FavoritoProduto_Dialog_Image.Source = "Favorito_Marcado_Icon64x.png";
                }
                else
                {
                    FavoritoProduto_Dialog_Image.Source = "Favorito_Desmarcado_Icon64x.png";
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// Adiciona um produto serviço ao favoritos
        /// </summary>
        /// <param name="produtoFavorito"></param>
        private void AdicionarFavoritos_Server(DCProdutoFavorito produtoFavorito)
        {
            // POSTs the favorite under the key "dcProdutoFavorito" to Favoritos.svc/adicionar
            // through a new BaseServer.
            if (CrossConnectivity.Current.IsConnected)
            {
                this.DialogProgress(true);

                try
                {
                    string upLoadUrl = http.GetUrl("Favoritos.svc/adicionar");

                    string value = JsonManager.PostSerialize("dcProdutoFavorito", produtoFavorito, typeof(DCProdutoFavorito));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(upLoadUrl), "POST", value);
                    http.proxy.UploadStringCompleted += AdicionarFavoritos_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    this.DialogProgress(false);

                    DisplayAlert("Atenção", "Não foi possível adicionar o produto aos FAVORITOS.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void AdicionarFavoritos_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // A true result needs no UI change because the icon was already switched. A false
            // result or any exception reverts the local state and alerts.
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        bool result = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");

                        if (result == false)
                        {
                            this.RevertFavoritoErroSetDesmarcado();
                            DisplayAlert("Atenção", "Não foi possível adicionar o produto aos favoritos.", "Ok");
                        }
                    }
                    catch (Exception ex)
                    {
                        this.RevertFavoritoErroSetDesmarcado();
                        DisplayAlert("Atenção", "Não foi possível adicionar o produto aos favoritos.", "Ok");
                    }

                    this.DialogProgress(false);
                });

            }).Start();
        }

        /// <summary>
        /// remove um produto serviço dos FAVORITOS
        /// </summary>
        /// <param name="produtoFavorito"></param>
        private void RemoverFavoritos_Server(DCProdutoFavorito produtoFavorito)
        {
            // Same pattern as adding, posted to Favoritos.svc/remover; the local flag and icon
            // were already changed by RemoverFavoritosOnAlertYesNoClicked.
            if (CrossConnectivity.Current.IsConnected)
            {
                this.DialogProgress(true);

                try
                {
                    string upLoadUrl = http.GetUrl("Favoritos.svc/remover");

                    string value = JsonManager.PostSerialize("dcProdutoFavorito", produtoFavorito, typeof(DCProdutoFavorito));

                    http = new BaseServer();
                    http.CreateWebClientPOST();

                    http.proxy.UploadStringAsync(new Uri(upLoadUrl), "POST", value);
                    http.proxy.UploadStringCompleted += RemoverFavoritos_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    this.DialogProgress(false);

                    DisplayAlert("Atenção", "Não foi possível remover o produto dos favoritos.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void RemoverFavoritos_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // A false result or an exception calls RevertFavoritoErroSetDesmarcado and alerts;
            // progress is hidden in every case.
            try
            {
                bool result = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");

                if (result == false)
                {
                    this.RevertFavoritoErroSetDesmarcado();
                    DisplayAlert("Atenção", "Não foi possível remover o produto dos favoritos.", "Ok");
                }
            }
            catch (Exception ex)
            {
                this.RevertFavoritoErroSetDesmarcado();
                DisplayAlert("Atenção", "Não foi possível remover o produto dos favoritos.", "Ok");
            }

            this.DialogProgress(false);
        }

        //#############################################################################################################
        //############            C#   G L O B A L       G E R E N C I A   V O L U M E 
        //#############################################################################################################
        /// <summary>
        /// Gerencia a exibição da tela de volume para quando for ter várias cidades de entrega e que terão valores mínimos diferentes,
        /// foi preciso criar esse tipo de gerenciamento de valor mínimo.
        /// </summary>
        private void GerenciarVisibilidadeEnderecoPrincipalParaVariasCidadesEntrega()
        {
            // The address grid starts hidden. The main address is picked only when there is more
            // than one minimum-value city and more than one address. Example: 2 cities and 3
            // addresses select the address with IsPrincipal, or null if none has it; 1 city or 1
            // address leaves EnderecoSelecionado unchanged.
            EnderecoSelecionado_Grid.IsVisible = false;

            if (valoresMinimo != null)
            {
                if (valoresMinimo.ValoresMinimiCompraCidadeEntrega.Count > 1 && valoresMinimo.Enderecos.Count > 1)
                {
                    EnderecoSelecionado = valoresMinimo.Enderecos.FirstOrDefault(v => v.IsPrincipal);

                    this.SetEnderecoSelecionadoParaVariasCidadesEntrega(EnderecoSelecionado);
                }
            }
        }
    }
}
