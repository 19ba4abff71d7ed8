/*
 * Shows the details of one order and lets the user act on it and on its products. Construction
 * queues work on the main thread that starts a POST for the order whose id is in
 * MeusPedidos_Page.PedidoResumido; the response fills the fields and product list and sets the
 * action button from the order status: cancel while in transit, redo when concluded or cancelled.
 * Tapping a listed product copies it into the shared produto field and opens a dialog where
 * quantity, notes, favorite, sharing and adding to the cart all act on that same object. Every web
 * call swaps in a new BaseServer in the http field, shows the progress dialog, and hides it again
 * in its completion handler or on an exception.
 */
using Mercado.ViewModels;
using Plugin.Connectivity;
using Plugin.Settings;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pedido_Info_Page : ContentPage
    {
        public static Boolean IsNewPedido = false;

        /// <summary>
        /// The item template is set before Inicializa queues the order request, so the list already
        /// has its template when the products arrive.
        /// </summary>
        public Pedido_Info_Page()
        {
            InitializeComponent();
            Produtos_ListView.ItemTemplate = CreateItemTemplate();
            Inicializa();
        }

        /// <summary>
        /// The worker thread does nothing but post to the main thread, so this block runs after the
        /// constructor returns, in this order: size the dialog images, color the loading indicator,
        /// hide the cancellation dialog, start the order request, then load the club image.
        /// </summary>
        void Inicializa()
        {
            var thread = new System.Threading.Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ImagemDialogo.AtualizarTamanhoImagem(FotoProduto_Dialog_image, Foto_Clube_Image);
                    Load_ActivityIndicator.Color = Stylesheet.DefaultBackgroundColor;
                    SetVisibilidadeCancelamentoPedido(false);
                    RecuperarPedido_Web();
                    SetCarregaImageClubeDialog();
                });
            });
            thread.Start();
        }

        void SetCarregaImageClubeDialog()
        {
            // The club image is only loaded while the company club is active; otherwise
            // Foto_Clube_Image keeps whatever source the XAML gave it.
            if (Storage.IsClubeDaEmpresaAtivo)
            {
                Foto_Clube_Image.Source = ImagemDialogo.GetUriImageSourceClube("site");
            }
        }

        /// <summary>
        /// Stores the status for AcoesPedido_TapGestureRecognizer_Tapped and configures the single
        /// action button. The button is hidden first, so any status other than the three handled
        /// below leaves it hidden. For example, an in-transit order gets a red "CANCELAR PEDIDO"
        /// button, and a concluded one gets a green "REFAZER PEDIDO".
        /// </summary>
        void GerenciaItemBar(int situacao)
        {
            statusPedido = (StatusPedido)situacao;
            AcoesPedido_Button.IsVisible = false;

            if (statusPedido == StatusPedido.EmTransito)
            {
                AcoesPedido_Text_Label.Text = "CANCELAR PEDIDO";
                AcoesPedido_Button.BackgroundColor = Color.Red;
                AcoesPedido_Button.IsVisible = true;
            }
            else if (statusPedido == StatusPedido.Concluido || statusPedido == StatusPedido.Cancelado)
            {
                AcoesPedido_Text_Label.Text = "REFAZER PEDIDO";
                AcoesPedido_Button.BackgroundColor = Color.Green;
                AcoesPedido_Button.IsVisible = true;
            }
        }

        /// <summary>
        /// While the product dialog is open, the back button only closes it. Returning true
        /// consumes the press. Otherwise the base handler runs and false lets normal back
        /// navigation happen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsDialogoVisivel())
            {
                // Null sender and args are fine here because the handler ignores both. Closing
                // this way also restores the quantity to its value from when the dialog opened.
                EscondeDialog_OnImageClicked(null, null);
                return true;
            }

            base.OnBackButtonPressed();

            return false;
        }

        /// <summary>
        /// Converts the tapped cart entity into the Models.Produto used by the dialog. Unit items
        /// (TipoUnidade 1) keep their quantities. Kilogram items (TipoUnidade 2) are converted to
        /// whole grams, truncated by the int cast. For example, Quantidade 1.5 and GramagemPadrao
        /// 0.25 become 1500 and 250, and 0.3333 kg becomes 333. Taps are refused when offline, when
        /// the item is not an EntidadeProdutoCarrinho, or when its stock is zero or less.
        /// </summary>
        void Produtos_ListView_ItemTapped(System.Object sender, ItemTappedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var item = e.Item as EntidadeProdutoCarrinho;

                if (item != null)
                {
                    if (item.Estoque > 0)
                    {
                        if (item.TipoUnidade == 1) // 1 = unidade
                        {
                            produto = new Models.Produto("Un", (int)item.Quantidade, 1, false) { GramagemPadrao = (int)item.GramagemPadrao, QuantPorCliente = (int)item.QuantPorCliente };
                        }
                        else if (item.TipoUnidade == 2) // 2 = KG
                        {
                            produto = new Models.Produto("g", (int)(item.Quantidade * 1000), (int)(item.GramagemPadrao * 1000), true) { GramagemPadrao = (int)(item.GramagemPadrao * 1000), QuantPorCliente = (int)(item.QuantPorCliente * 1000) };
                        }

                        produto.IdProdutoGenerico = item.IdProdutoGenerico;
                        produto.Id = item.IdProdutoGenerico;
                        produto.IdProdEmpresa = item.IdProdutoEmpresa;
                        produto.UrlFoto = item.UrlImagem;
                        produto.NomeProduto = item.NomeProduto;
                        produto.Descricao = item.DescricaoProduto;
                        produto.Preco = item.PrecoProduto;
                        produto.PrecoAntigo = item.PrecoRiscado;
                        produto.PrecoClube = item.PrecoClube;
                        produto.PrecoAtacado = item.PrecoAtacado;
                        produto.IsOferta = item.IsOferta;
                        produto.IsExclusivo = item.IsExclusivo;
                        produto.IsClube = item.IsClube;
                        produto.IsAtacado = item.IsAtacado;
                        // Keeps the quantity from when the dialog opened so that closing without
                        // adding can put it back.
                        produto.Qtd_Anterior = produto.Qtd;
                        produto.Estoque = item.Estoque;
                        produto.QuantidadeAtacado = item.QuantidadeAtacado;

                        // The total is computed before the dialog fields are filled so they show
                        // the current price. The dialog becomes visible last, after the extra
                        // product details request has been started.
                        produto.CalculaPrecoTotal();

                        SetPrecoTotalPelaQuantidade_Dialogo();
                        SetProdutoNoDialogo();
                        SetIconeFavorito();
                        GetProdutoResumido_Web(item.IdProdutoGenerico);
                        SetVisibilidadeDialogoProduto(true);

                        return;
                    }
                    else
                        DisplayAlert("Atenção", "Produto sem estoque no momento.", "Ok");
                }
                else
                    DisplayAlert("Atenção", "Não foi possível recuperar o produto selecionado.", "Ok");
            }
            else
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        /// <summary>
        /// Opens the cancellation dialog for an in-transit order, or starts the redo flow for a
        /// concluded or cancelled one. statusPedido stays None until the order has loaded, so taps
        /// before then do nothing.
        /// </summary>
        void AcoesPedido_TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (statusPedido == StatusPedido.EmTransito)
                {
                    SetVisibilidadeCancelamentoPedido(true);
                }
                else if (statusPedido == StatusPedido.Concluido || statusPedido == StatusPedido.Cancelado)
                {
                    OnAlertAddCarrinhoClicked();
                }
            }
            else
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        /// <summary>
        /// Restores the quantity to its value when the dialog opened and pushes it to
        /// ManagerCarrinho before hiding the dialog, so edits made with the plus and minus buttons
        /// are dropped.
        /// </summary>
        void EscondeDialog_OnImageClicked(System.Object sender, System.EventArgs e)
        {
            produto.Qtd = produto.Qtd_Anterior;
            ManagerCarrinho.GetUpdateQtdProduto(produto);
            SetVisibilidadeDialogoProduto(false);
        }

        /// <summary>
        /// Removing a favorite first asks for confirmation, and the flag flips only if the user
        /// says yes. Adding a favorite sends the request and flips the flag and icon at once,
        /// without waiting for the server's answer.
        /// </summary>
        async void FavoritoProduto_OnImageClicked(System.Object sender, System.EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (produto.IsFavorito)
                {
                    RemoverFavoritosOnAlertYesNoClicked();
                }
                else
                {
                    AdicionarProdutoAosFavoritos_Web();
                    produto.IsFavorito = !produto.IsFavorito;
                    SetIconeFavorito();
                }
            }
            else
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
        }

        async void ShareProduto_OnImageClicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // The shared link points at the store site's product page and carries both the
                    // generic id and the company product id as query parameters.
                    var url = StorageEmpresa.SiteUrl + "/Produto?codProduto=" + produto.IdProdutoGenerico + "&codProdutoEmpresa=" + produto.IdProdEmpresa;
                    await new ShareItem().ShareUri(url);
                }
                catch (Exception)
                {
                    await DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar o mecanismo de compartilhamento.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// The product can only be added when it has a positive company product id. If there are
        /// already products in the cart, the update call is used; otherwise the add call is used.
        /// </summary>
        void Adicionar_Dialog_Clicked(System.Object sender, System.EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Assim davolta para thread principal
                var thread = new System.Threading.Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        if (produto.IdProdEmpresa > 0)
                        {
                            if (IsTemProdutosNoCarrinho())
                            {
                                AtualizarProdutoCarrinho_Web();
                            }
                            else
                            {
                                AdicionarProdutoCarrinho_Web();
                            }
                        }
                        else
                        {
                            DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível adicionar o produto.\nTente novamente mais tarde.", "Ok");
                        }
                    });
                });
                // As a background thread, this worker does not keep the process alive.
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// Raises the quantity by one step of QtdInicial. A QuantPorCliente of 0 means there is no
        /// per-customer limit. For example, with a step of 250 g, Qtd 750 and a limit of 1000, one
        /// tap gives 1000, and the next tap fails the check and shows the limit alert. When stock
        /// blocks the increase, the total is still recomputed, so the dialog matches the current
        /// quantity.
        /// </summary>
        async void Mais_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            if (IsProdutoTemEstoquePelaQuantidadeAdicionada())
            {
                if (produto.QuantPorCliente == 0 || produto.Qtd < produto.QuantPorCliente)
                {
                    produto.Qtd += produto.QtdInicial;

                    GerenciaQuantidadeMaximaPorCliente();

                    produto.CalculaPrecoTotal();

                    SetPrecoTotalPelaQuantidade_Dialogo();
                }
                else
                {
                    await DisplayAlert(StorageEmpresa.NomeLoja, "Este produto tem Limite de venda de " + produto.QuantPorCliente + produto.UnMedida + " por cliente", "Entendi");
                }
            }
            else
            {
                produto.CalculaPrecoTotal();
                SetPrecoTotalPelaQuantidade_Dialogo();
                await DisplayAlert("Atenção", "Limite de estoque atingido para este produto.", "Ok");
            }

            // The wholesale price display is re-evaluated on every tap, whichever branch ran.
            GerenciarPrecoAtacado_DialogoProduto();
        }

        /// <summary>
        /// Lowers the quantity by one step but never below one step. For example, with a step of
        /// 250, Qtd 500 becomes 250, and Qtd 300 drops to 50 and is raised back to 250. At or below
        /// one step, only the wholesale price display is refreshed.
        /// </summary>
        void Menos_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            if (produto.Qtd > produto.QtdInicial)
            {
                produto.Qtd -= produto.QtdInicial;

                if (produto.Qtd <= produto.QtdInicial)
                {
                    produto.Qtd = produto.QtdInicial;
                }

                produto.CalculaPrecoTotal();
                SetPrecoTotalPelaQuantidade_Dialogo();
            }

            GerenciarPrecoAtacado_DialogoProduto();
        }

        void Obs_Entry_Dialog_Container_Completed(System.Object sender, System.EventArgs e)
        {
            // Drops focus from the note field when the user completes input.
            Obs_Entry_Dialog.Unfocus();
        }

        void Obs_Entry_Dialog_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Copies the note into produto on every keystroke, so it is already current when the
            // product is added.
            produto.Obs = Obs_Entry_Dialog.Text;
        }

        /// <summary>
        /// The cancellation reason must be longer than 10 characters after trimming. For example,
        /// "Atrasou" (7 characters) is rejected and an 11-character reason passes. A missing entry
        /// and null text both produce the blank-field alert.
        /// </summary>
        async void ConfirmaCacelamento_Pedido_Button_TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (MensageCancelamento_Entry != null)
                {
                    if (MensageCancelamento_Entry.Text != null)
                    {
                        if (MensageCancelamento_Entry.Text.Trim().Length > 10)
                        {
                            OnAlertCacelarPedidoClicked();
                        }
                        else
                        {
                            await DisplayAlert(StorageEmpresa.NomeLoja, "Sua mensgem esta muito pequena! \n\nDigite uma mensagem maior.", "Ok");
                            return;
                        }
                    }
                    else
                    {
                        await DisplayAlert(StorageEmpresa.NomeLoja, "Campo em branco.", "Ok");
                    }
                }
                else
                {
                    await DisplayAlert(StorageEmpresa.NomeLoja, "Campo em branco.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        void FecharDialogo_CancelamentoPedido_TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            SetVisibilidadeCancelamentoPedido(false);
        }

        void SetVisibilidadeCancelamentoPedido(Boolean valor)
        {
            Dialog_Cancelamento_Pedido.IsVisible = valor;
        }

        /// <summary>
        /// Setting Qtd to 0 before RemoveCommand runs passes the removal to the view model through
        /// the product itself. Any exception from the command is swallowed, and in that case the
        /// dialog stays open.
        /// </summary>
        async void OnAlertYesNoClicked()
        {
            var answer = await DisplayAlert("Excluir", "Deseja remover este produto do carrinho de compras?", "Remover", "Cancelar");
            if (answer)
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        produto.Qtd = 0;
                        ProdutoViewModel.RemoveCommand.Execute(produto);
                        SetVisibilidadeDialogoProduto(false);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                else
                    await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// After confirmation, the dialog closes and the flag and icon flip before the removal
        /// request is sent, so the UI does not wait for the server.
        /// </summary>
        async void RemoverFavoritosOnAlertYesNoClicked()
        {
            var answer = await DisplayAlert("Remover produto", "Deseja Remover o produto " + produto.NomeProduto + " da sua lista de favoritos?", "Sim", "Não");
            if (answer)
            {
                SetVisibilidadeDialogoProduto(false);
                produto.IsFavorito = !produto.IsFavorito;
                SetIconeFavorito();
                RemoverProdutoDosFavoritos_Web();
            }
        }

        async void OnAlertCacelarPedidoClicked()
        {
            var answer = await DisplayAlert("Cancelar pedido", "Deseja realmente cancelar o pedido? \nO pedido será cancelado, mas você poderá refazê - lo a qualquer momento na área \"Meus pedidos\".", "Sim", "Não");
            if (answer)
            {
                // Sends the trimmed reason. It is the same text that passed the length check in
                // the confirmation handler.
                CancelarPedido_Web(MensageCancelamento_Entry.Text.Trim());
            }
        }

        /// <summary>
        /// The redo confirmation is offered only when at least one product still has stock. Its
        /// message is followed by a note giving how many products will be left out.
        /// </summary>
        async void OnAlertAddCarrinhoClicked()
        {
            var qtdSemEstoque = GetQuantidadeDeProdutosSemEstoque();

            if (IsNemTodosProdutosPedidoEstaoSemEstoque(qtdSemEstoque))
            {
                var answer = await DisplayAlert("Adicionar ao carrinho", "Deseja adicionar todos os produtos desse pedido ao carrinho? \nVocê poderá editar esses produtos na página \"Carrinho de compras\"" + GetMensagemEstoqueProduto(qtdSemEstoque), "Sim", "Não");
                if (answer)
                {
                    RefazerPedido_Web();
                }
            }
            else
            {
                await DisplayAlert("ATENÇÃO", "Não será possível refazer o pedido.\nTodos os produtos do pedido estão sem estoque.", "Ok");
            }
        }

        /// <summary>
        /// Builds the stock warning appended to the redo confirmation. For example, 1 gives the
        /// singular sentence, 3 gives "3 produtos não serão adicionados…", and 0 or any negative
        /// count gives an empty string, so nothing is appended.
        /// </summary>
        String GetMensagemEstoqueProduto(Int32 quantidade)
        {
            var Mensagem = "\n\nATENÇÃO\n";

            if (quantidade == 1)
            {
                return Mensagem + "1 produto não será adicionado ao carrinho de compras, por não possuir estoque.";
            }
            else if (quantidade > 1)
            {
                return Mensagem + quantidade + " produtos não serão adicionados ao carrinho de compras, por não possuírem estoque.";
            }

            return "";

        }

        /// <summary>
        /// The URL is built with the current http instance before a fresh BaseServer replaces it,
        /// and the new instance carries this request. The completion handler is attached after the
        /// upload has started. The progress dialog shown here is hidden by that handler, or at once
        /// if building or sending the request throws.
        /// </summary>
        async void AdicionarProdutoAosFavoritos_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                try
                {
                    var uri = new Uri(http.GetUrl("Favoritos.svc/adicionar"));
                    var result = JsonManager.PostSerialize("dcProdutoFavorito", GetDCProdutoFavorito(), typeof(DCProdutoFavorito));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(uri, "POST", result);
                    http.proxy.UploadStringCompleted += RespostaWeb_AdicionaProdutoAosFavoritos;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    await DisplayAlert("Atenção", "Não foi possível adicionar o produto aos favoritos.", "Ok");
                }
            }
            else
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
        }

        /// <summary>
        /// Reads the boolean "result" from the response. A false value and any exception, including
        /// one thrown when reading e.Result after a failed request, both show the failure alert.
        /// The progress dialog is hidden on every path.
        /// </summary>
        void RespostaWeb_AdicionaProdutoAosFavoritos(System.Object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            try
            {
                if ((Boolean)JsonManager.DeserializeObject<Boolean>(e.Result, "result"))
                {
                    DisplayAlert("Produto Adicionado", "O produto foi adicionado com sucesso aos seus favoritos!", "Ok");
                }
                else
                {
                    DisplayAlert("Atenção", "Não foi possível adicionar o produto aos favoritos.", "Ok");
                }
            }
            catch (Exception)
            {
                DisplayAlert("Atenção", "Não foi possível adicionar o produto aos favoritos.", "Ok");
            }

            DialogProgress(false);
        }

        /// <summary>
        /// Follows the same request pattern as adding a favorite, but posts to the remove endpoint
        /// with the same DCProdutoFavorito payload.
        /// </summary>
        void RemoverProdutoDosFavoritos_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                try
                {
                    var uri = new Uri(http.GetUrl("Favoritos.svc/remover"));
                    var result = JsonManager.PostSerialize("dcProdutoFavorito", GetDCProdutoFavorito(), typeof(DCProdutoFavorito));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(uri, "POST", result);
                    http.proxy.UploadStringCompleted += RespostaWeb_RemoverProdutoDosFavoritos;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível remover o produto dos favoritos.", "Ok");
                }
            }
            else
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        /// <summary>
        /// Hides the progress dialog on every path, whether the server confirmed the removal,
        /// refused it, or the response could not be read.
        /// </summary>
        void RespostaWeb_RemoverProdutoDosFavoritos(System.Object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            try
            {
                if ((Boolean)JsonManager.DeserializeObject<Boolean>(e.Result, "result"))
                {
                    DisplayAlert("Atenção", "O produto foi removido do seus FAVORITOS.", "Ok");
                }
                else
                {
                    DisplayAlert("Atenção", "Não foi possível remover o produto dos favoritos.", "Ok");
                }
            }
            catch (Exception)
            {
                DisplayAlert("Atenção", "Não foi possível remover o produto dos favoritos.", "Ok");
            }

            DialogProgress(false);
        }

        /// <summary>
        /// The order id comes from the static MeusPedidos_Page.PedidoResumido, so it must be set
        /// before this page is constructed.
        /// </summary>
        void RecuperarPedido_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                try
                {
                    var uri = new Uri(http.GetUrl("Pedidos.svc/getPedidoAsync"));
                    var result = JsonManager.PostSerialize("codPedido", MeusPedidos_Page.PedidoResumido.IdPedido, typeof(Int32));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(uri, "POST", result);
                    http.proxy.UploadStringCompleted += RespostaWeb_RecuperarPedido;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível recuperar o pedido.", "Ok");
                }
            }
            else
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        /// <summary>
        /// All handling runs through BeginInvokeOnMainThread, so the controls are updated on the
        /// main thread. The steps run in order: store the order, process its product list, fill the
        /// fields, bind the list, then set the action button from the status. A null result or any
        /// exception shows the same alert, and the progress dialog is hidden either way.
        /// </summary>
        void RespostaWeb_RecuperarPedido(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            var thread = new System.Threading.Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var pedido = JsonManager.DeserializeObject<EntidadePedidoCompleto>(e.Result, "result") as EntidadePedidoCompleto;

                        if (pedido != null)
                        {
                            PedidoCompleto = pedido;

                            TrataDadosListPedidoCompleto(pedido);
                            SetDadosPedidoNosCampos(pedido);
                            SetProdutosNoControleListView();
                            GerenciaItemBar(pedido.StatusPedido);
                        }
                        else
                            DisplayAlert("Atenção", "Não foi possível recuperar o pedido.", "Ok");
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar o pedido.", "Ok");
                    }

                    DialogProgress(false);
                });
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Posts a DCCancelamentoPedido built from the user's reason, following the same progress
        /// and error pattern as the other requests.
        /// </summary>
        void CancelarPedido_Web(String motivo)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                try
                {
                    var uri = new Uri(http.GetUrl("Pedidos.svc/cancelarPedido"));
                    var result = JsonManager.PostSerialize("dcCancelamento", GetDCCancelamentoPedido(motivo), typeof(DCCancelamentoPedido));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(uri, "POST", result);
                    http.proxy.UploadStringCompleted += RespostaWeb_CancelarPedido;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível cancelar o pedido.", "Ok");
                }
            }
            else
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        /// <summary>
        /// When the server confirms the cancellation, the page is popped from the navigation stack
        /// right after the success alert is requested. On failure the page stays, and the progress
        /// dialog is hidden either way.
        /// </summary>
        void RespostaWeb_CancelarPedido(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            try
            {
                if ((Boolean)JsonManager.DeserializeObject<Boolean>(e.Result, "result"))
                {
                    DisplayAlert(StorageEmpresa.NomeLoja, "Seu pedido foi cancelado com sucesso.", "Ok");
                    Navigation.PopAsync();
                }
                else
                {
                    DisplayAlert("Atenção", "Não foi possível cancelar o pedido.", "Ok");
                }
            }
            catch (Exception)
            {
                DisplayAlert("Atenção", "Não foi possível cancelar o pedido.", "Ok");
            }

            DialogProgress(false);
        }

        Produto_ViewModel ProdutoViewModel { get; set; }
        /// <summary>
        /// The product shown in the dialog. It is replaced on each list tap and read by every
        /// dialog handler.
        /// </summary>
        Models.Produto produto { get; set; }
        /// <summary>
        /// The last order loaded from the server, replaced on each successful load.
        /// </summary>
        EntidadePedidoCompleto PedidoCompleto { get; set; }
        /// <summary>
        /// Starts as None, so the action button does nothing until GerenciaItemBar runs.
        /// </summary>
        StatusPedido statusPedido = StatusPedido.None;
        /// <summary>
        /// Replaced with a new instance by every request method after the request URL has been
        /// built.
        /// </summary>
        BaseServer http = new BaseServer();
    }
}
