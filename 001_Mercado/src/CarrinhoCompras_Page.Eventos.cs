/*
 * Handles the shopping cart page's events: a product detail dialog, removal, sharing, and the
 * choice between store pickup and home delivery that leads to checkout. Tapping a cart row stores
 * the row in the shared produto field and saves its quantity in Qtd_Anterior; the dialog's plus,
 * minus, note, close and add handlers all work on that same object. The pickup and delivery
 * handlers read the shared valoresMinimo and do nothing while it is null. They compare
 * TotalPedido, which SetTotalLabel fills, with the minimum for the chosen mode. Before
 * FinalizaPedido runs they set FinalizaPedido_Page's static pickup flag. Most UI updates are
 * posted to the main thread with Device.BeginInvokeOnMainThread.
 */
using Mercado.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
	public partial class CarrinhoCompras_Page : ContentPage
	{
        #region ENDERECO - RETIRADA OU ENTREGA

        /// <summary>
        /// Shows the address picked from the delivery address sheet as two lines in the summary
        /// grid and makes the grid visible.
        /// </summary>
        private void SetEnderecoSelecionadoParaVariasCidadesEntrega(EntidadeEndereco endereco)
        {
            EnderecoParte1_Label.Text = endereco.EnderecoLogradouroNumero;
            EnderecoParte2_Label.Text = endereco.EnderecoBairroCidade;
            this.EnderecoSelecionado_Grid.IsVisible = true;
        }
        #endregion
        #region METODOS USADOS

        /// <summary>
        /// Sets the current product back to not-favourite and redraws the favourite icon so that
        /// the icon matches the flag.
        /// </summary>
        private void RevertFavoritoErroSetDesmarcado()
        {
            produto.IsFavorito = false;
            SetIconFavorito();
        }

        #region REMOVE ITEM
        /// <summary>
        /// Checks connectivity first, so the confirmation dialog only opens while a connection is
        /// reported; otherwise only the no-connection alert is shown.
        /// </summary>
        private async void RemoveProduto_OnImageClicked()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                OnAlertYesNoClicked();
            }

            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Asks for confirmation, then checks connectivity again, because the connection can drop
        /// while the dialog is open. The removal request names the cart by StoragePedido.IdCarrinho
        /// and the item by the product's IdProdEmpresa.
        /// </summary>
        private async void OnAlertYesNoClicked()
        {
            var answer = await DisplayAlert("Excluir", "Deseja remover este produto do carrinho de compras?", "Remover", "Cancelar");
            if (answer)
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        // Any exception thrown while starting the removal is caught and ignored,
                        // so the user gets no message when this call fails.
                        this.RemoverProdutoCarrinho(new DCProdutoPedido { IdPedido = StoragePedido.IdCarrinho, IdProdutoEmpresa = produto.IdProdEmpresa });
                    }
                    catch (Exception)
                    {
                    } 
                }

                else
                {
                    await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
                }
            }
        }
        #endregion

        #region DIALOG

        /// <summary>
        /// Closing the dialog without adding discards the edits: the quantity goes back to the
        /// value saved when the row was tapped. For example, if it was 2 and the user raised it to
        /// 5, it returns to 2 before ManagerCarrinho is updated and the dialog is hidden.
        /// </summary>
        private void EscondeDialog_OnImageClicked()
        {
            this.produto.Qtd = this.produto.Qtd_Anterior;
            ManagerCarrinho.GetUpdateQtdProduto(this.produto);
            this.ShowDialogProduto(false);
        }

        /// <summary>
        /// Sends the dialog's current state to the cart: order, branch, product, purchase price,
        /// quantity from GetQtd() and the note typed into the observation entry.
        /// </summary>
        private void Adicionar_Dialog_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                this.AtualizaProdutoCarrinho(new DCProdutoPedido
                {
                    IdPedido = StoragePedido.IdCarrinho,
                    IdFilial = StorageEmpresa.IdFilial,
                    IdProdutoEmpresa = this.produto.IdProdEmpresa,
                    PrecoCompra = this.produto.PrecoCompra,
                    Quantidade = this.produto.GetQtd(),
                    Observacao = this.produto.Obs
                });
            }

            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }
        #endregion

        /// <summary>
        /// Opens the pickup/delivery chooser and requests the minimum order values. The Entrega and
        /// Retirada handlers depend on those values.
        /// </summary>
        private void Continuar_ButtonClicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                this.Dialog_Retirada_Entrega.IsVisible = true;
                RecuperaValoresMinimosEntregaRetirada();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }
        /// <summary>
        /// Routes to checkout. If there is no logged-in user, the login/register sheet is shown
        /// instead. If the cart has no products, an empty-cart alert is shown. On every path the
        /// pickup/delivery dialog is hidden at the end.
        /// </summary>
        private async void FinalizaPedido()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Only an empty UserID sends the user to the sign-in choice.
                if (StorageUsuario.UserID== "")
                {
                    this.GerenciaUsuarioToSendPage();
                }
                else
                {
                    // The checkout page is opened without passing data; it relies on the values
                    // already stored.
                    if (produtoViewModel.GetQuantidadeProdutos() > 0)
                    {
                        // Dados já carregados
                        await Navigation.PushAsync(new FinalizaPedido_Page());
                    }
                    else
                    {
                        await DisplayAlert("CARRINHO VÁZIO", "Para finalizar sua compra é necessário ter produtos em seu carrinho de compras, volte e adicione produtos.", "Entendi");
                    }
                }
            }

            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }

            // GerenciaUsuarioToSendPage is not awaited, so on that path this line runs while the
            // action sheet is still open.
            this.Dialog_Retirada_Entrega.IsVisible = false;
        }

        #region GERENCIAMENTO DE USUARIO - ENVIO DE TELA
        /// <summary>
        /// The action sheet answer is compared with the button texts. Any other answer, such as
        /// FECHAR or dismissing the sheet, does nothing.
        /// </summary>
        private async void GerenciaUsuarioToSendPage()
        {
            var answer = await DisplayActionSheet("Olá, você ainda não se cadastrou ou se conectou", null, null, this.GetButtonsDisplayActionSheet());

            if (answer == "ENTRAR")
            {
                // Caso a tela de login seja chamada a partir do carryinho de compras
                // Será necessário confirmar a navegação da pagina de CarrinhoCompras_Page
                // Para que se evite um envio de pedido sem a validação do cliente
                IsCarrinho = true;
                await Navigation.PushAsync(new Login_Page());
            }
            else if (answer == "CADASTRAR-SE")
            {
                IsCarrinho = true;
                await Navigation.PushAsync(new CadastroCliente_Page());
            }
        }

        /// <summary>
        /// On iOS the sheet gets an explicit FECHAR button as a way to close it. Other platforms
        /// get only the two action buttons.
        /// </summary>
        private string[] GetButtonsDisplayActionSheet()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                return new string[] { "ENTRAR", "CADASTRAR-SE", "FECHAR" };
            }

            else
            {
                return new string[] { "ENTRAR", "CADASTRAR-SE" };
            }
        }
        #endregion
        /// <summary>
        /// Fills and opens the product dialog for the tapped row. The work runs on the main thread
        /// because the new thread only posts it there.
        /// </summary>
        private async void Carrinho_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {

                Thread thread = new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.Descricao_Dialog_Label.IsVisible = false;
                        // produto is cleared first, so a tapped item that is not a Produto leaves
                        // it null and the dialog stays closed.
                        produto = null;
                        produto = e.Item as Produto;

                        if (produto != null)
                        {
                            LoadImageProdutoInDialog();
                            GetProdutoresumido(produto.IdProdutoGenerico);

                            // The quantity is saved here, before any dialog button can change it.
                            // EscondeDialog_OnImageClicked restores this value when the dialog is
                            // closed without adding.
                            produto.Qtd_Anterior = produto.Qtd;

                            SetProdutoInDialog();
                            SetIconFavorito();

                            ShowDialogProduto(true);
                        }
                    });
                });
                thread.Start();
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// Clears the old picture at once, so the previous product's image is not shown while the
        /// new one loads. It then shows the club badge when the product is a club item.
        /// </summary>
        private void LoadImageProdutoInDialog()
        {

            Thread thread = new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.FotoProduto_Dialog_image.Source = null;

                    // The photo URL has "app" replaced by "site", which affects every occurrence
                    // in the string. Caching is off, so each open downloads the image again. An
                    // empty or non-absolute UrlFoto leaves the image empty.
                    if (Uri.TryCreate(produto.UrlFoto.Replace("app", "site"), UriKind.Absolute, out Uri urlFoto))
                        this.FotoProduto_Dialog_image.Source = new UriImageSource()
                        {
                            CachingEnabled = false,
                            Uri = urlFoto
                        };


                    Foto_Clube_Image.IsVisible = produto.IsClube;

                });
            })
            { IsBackground = true };
            thread.Start();
        }

        private void Carrinho_ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            
        }
        /// <summary>
        /// Removes focus when the note entry is completed, which closes the keyboard.
        /// </summary>
        private void Obs_Entry_Dialog_Container_Completed(object sender, EventArgs e)
        {
            this.Obs_Entry_Dialog.Unfocus();
        }

        /// <summary>
        /// Copies each change of the note into produto.Obs. Adicionar_Dialog_Clicked sends that
        /// value as Observacao.
        /// </summary>
        private void Obs_Entry_Dialog_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.produto.Obs = this.Obs_Entry_Dialog.Text;
        }
        /// <summary>
        /// Lowers the quantity by one step of QtdInicial, and only while Qtd is above QtdInicial.
        /// With Qtd 5 and step 2 it goes 5, 3, 1 and then stops, because 1 is not above 2.
        /// </summary>
        private void Menos_Button_Clicked(object sender, EventArgs e)
        {
            if (produto.Qtd > produto.QtdInicial)
            {
                this.produto.Qtd -= this.produto.QtdInicial;
                this.produto.CalculaPrecoTotal();
                this.SetProdutoInDialog_QtdPreco();
            }

            // Runs even when the quantity did not change, so the wholesale price highlight always
            // matches the current quantity.
            this.GerenciarPrecoAtacado_DialogoProduto();
        }
        /// <summary>
        /// Tells whether one more step still fits in stock. For gram products, Qtd is in grams and
        /// Estoque is compared in thousands of grams. For other units, Qtd and Estoque are compared
        /// directly.
        /// </summary>
        private bool IsEstoqueValidoComprar()
        {
            // Example: Qtd 500 and GramagemPadrao 250 give 750 / 1000 = 0.75. With Estoque 1 this
            // returns true. With Estoque 0.7 it returns false and the next line clamps Qtd to 700.
            if (this.produto.UnMedida == "g")
            {
                var result = (this.produto.Qtd + this.produto.GramagemPadrao);
                var resultConvert = result / 1000m;
                if (resultConvert < produto.Estoque)
                {
                    return true;
                }
                else
                {
                    // Side effect: on failure for a gram product, the quantity is set to the whole
                    // stock in grams before false is returned.
                    produto.Qtd = decimal.ToInt32(produto.Estoque * 1000);
                    return false;
                }
            }
            else
            {
                // For other units, one more unit is allowed only while Qtd is strictly below
                // Estoque. With Estoque 3, quantities 0 to 2 may still grow.
                return this.produto.Qtd < this.produto.Estoque;
            }           
        }

        /// <summary>
        /// Raises the quantity by one QtdInicial step after checking both the stock limit and the
        /// per-customer limit. Each outcome updates the wholesale highlight at the end.
        /// </summary>
        private async void Mais_Button_Clicked(object sender, EventArgs e)
        {
            if (IsEstoqueValidoComprar())
            {
                // QuantPorCliente 0 means there is no per-customer limit.
                if(produto.QuantPorCliente == 0 || produto.Qtd < produto.QuantPorCliente)
                {
                    this.produto.Qtd += this.produto.QtdInicial;
                    // A step can overshoot the limit. For example, Qtd 4 plus step 2 with a limit
                    // of 5 gives 6, which is clamped back to 5 here.
                    ReforcoQuantidadeMaxCliente();
                    this.produto.CalculaPrecoTotal();
                    this.SetProdutoInDialog_QtdPreco();
                }

                else
                {
                    await DisplayAlert(StorageEmpresa.NomeLoja,
                        string.Format("Este produto tem Limite de venda de {0}{1} por cliente",
                        produto.QuantPorCliente,
                        this.produto.UnMedida), "Entendi");
                }
            }
            else
            {
                // The stock check may have just clamped a gram quantity, so the total and labels
                // are recomputed before the alert is shown.
                this.produto.CalculaPrecoTotal();
                this.SetProdutoInDialog_QtdPreco();
                await DisplayAlert("Atenção", "Limite de estoque atingido para este produto.", "Ok");
            }

            GerenciarPrecoAtacado_DialogoProduto();
        }

        /// <summary>
        /// Caps Qtd at QuantPorCliente when a positive limit exists. A null product or a limit of 0
        /// leaves the quantity unchanged.
        /// </summary>
        private void ReforcoQuantidadeMaxCliente()
        {
            if(produto != null)
            {
                if(produto.QuantPorCliente > 0)
                {
                    if(produto.Qtd > produto.QuantPorCliente)
                    {
                        produto.Qtd = produto.QuantPorCliente;
                    }
                }
            }
        }
        /// <summary>
        /// Hardware back closes the product dialog first, restoring the saved quantity, and then
        /// the pickup/delivery dialog. Each of these cases consumes the press by returning true.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsDialogVisible())
            {
                EscondeDialog_OnImageClicked();
                return true;
            }

            else if (this.Dialog_Retirada_Entrega.IsVisible)
            {
                this.Dialog_Retirada_Entrega.IsVisible = false;
                return true;
            }

            // With no overlay open, the press is not consumed, so the page's normal back
            // navigation happens.
            base.OnBackButtonPressed();
            return false;
        }

        private void Close_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            this.Dialog_Retirada_Entrega.IsVisible = false;
        }

        /// <summary>
        /// Compares the cart total with the minimum for the delivery city. With TotalPedido 45 and
        /// a minimum of 50, the alert shows both amounts in currency format and checkout does not
        /// start.
        /// </summary>
        private void ValidarValorpedidoMinimo(decimal valorDaCampra)
        {
            if(this.TotalPedido >= valorDaCampra)
            {
                // The static flag is set before FinalizaPedido to mark this order as a delivery
                // for the checkout page.
                FinalizaPedido_Page.isRetiradaLojaFromFinalizaPedido = false;
                this.FinalizaPedido();
            }
            else
            {
                DisplayAlert("Atenção", this.GetMensagemValorPedidoNaoAtingido_Entrega(valorDaCampra), "Entendi");
            }
        }
        /// <summary>
        /// Offers to open the address registration page when delivery is chosen but no address
        /// exists.
        /// </summary>
        private async void MensagemSemEnderecoCadastrado()
        {
            var result = await DisplayAlert("Atenção", "Para receber o seu pedido em casa é preciso tem um endereço cadastrado!\n\nDeseja cadastrar um novo endereço?", "Sim, cadastrar endereço", "Não agora");
            if (result)
            {
                await Navigation.PushAsync(new CadastroEndereco_Page());
            }
        }
        /// <summary>
        /// Picks the delivery minimum for the cart. If only one delivery city is configured, its
        /// ValorMinEntrega is used. Otherwise the minimum comes from the city of the user's single
        /// address or of the address already selected. If several addresses exist and none is
        /// selected, the address sheet opens.
        /// </summary>
        private void Entrega_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                Thread thread = new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // When valoresMinimo has not been filled yet, tapping does nothing.
                        if (this.valoresMinimo != null)
                        {
                            if (this.valoresMinimo.Enderecos != null && this.valoresMinimo.Enderecos.Count > 0)
                            {
                                if (this.valoresMinimo.PermiteEntrega)
                                {
                                    // The chain checks, in order: addresses exist, delivery is
                                    // allowed, then the number of configured delivery cities.
                                    if (this.valoresMinimo.ValoresMinimiCompraCidadeEntrega.Count == 1) // CIDADE UNICA DO CLIENTE QUE COMPRA E RECEBE, CADASTRADA NO ESTENDIMENTO DA EMPRESA PARA RECEBER
                                    {
                                        this.ValidarValorpedidoMinimo(this.valoresMinimo.ValorMinEntrega);
                                    }
                                    else
                                    {
                                        if (this.valoresMinimo.Enderecos.Count > 0) // CIDADE CENTRAL E SECUNDARIAS PARA COMPRA
                                        {
                                            // With exactly one address, its city is matched to a
                                            // configured city. If no city matches, nothing
                                            // happens.
                                            if (this.valoresMinimo.Enderecos.Count == 1) // SELECIONA O UNICO ENDERECO AUTOMATICAMENTE
                                            {
                                                var IdCidadeEndereco = this.valoresMinimo.Enderecos[0].IdCidade;

                                                var dados = this.valoresMinimo.ValoresMinimiCompraCidadeEntrega.FirstOrDefault(v => v.IdCidade == IdCidadeEndereco);
                                                if (dados != null)
                                                {
                                                    this.ValidarValorpedidoMinimo(dados.ValorMinimoCompra);
                                                }
                                            }
                                            else
                                            {
                                                // SELECIONA O ENDERECO QUE JA FORA SELECIONADO
                                                if (this.EnderecoSelecionado != null)
                                                {
                                                    // The selected address's city has to be among the
                                                    // delivery cities; otherwise the user is told that
                                                    // the city is not served.
                                                    var dados = this.valoresMinimo.ValoresMinimiCompraCidadeEntrega.FirstOrDefault(c => c.IdCidade == this.EnderecoSelecionado.IdCidade);
                                                    if (dados != null)
                                                    {
                                                        this.ValidarValorpedidoMinimo(dados.ValorMinimoCompra);
                                                    }
                                                    else
                                                    {
                                                        DisplayAlert("Atenção", "Não realizamos entregas na cidade do endereço selecionado", "Entendi");
                                                    }
                                                }

                                                // TEM MAIS DO QUE 1 ENDERECO CADASTRADO, POREM AINDA NÃO TEVE UM SELECIONADO
                                                else
                                                {
                                                    // Opens the address sheet instead of validating. The
                                                    // user has to tap delivery again after picking an
                                                    // address.
                                                    this.AbrirDisplayEndrecosEntrega();
                                                }
                                            }
                                        }

                                        else // NÃO TEM ENDEREÇO CADASTRADO
                                        {
                                            this.MensagemSemEnderecoCadastrado();
                                        }
                                    }
                                }
                                else
                                {
                                    DisplayAlert(StorageEmpresa.NomeLoja, "No momento não estamos realizando entregas.", "Ok");
                                }
                            }
                            else // NÃO TEM ENDEREÇO CADASTRADO
                            {
                                this.MensagemSemEnderecoCadastrado();
                            }
                        }
                    });
                })
                { IsBackground = true };
                thread.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Store pickup needs valoresMinimo to be loaded, pickup to be allowed and the cart total
        /// to reach ValorMinRetirada. Each failed check except the first shows its own alert.
        /// </summary>
        private void Retirada_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                Thread thread = new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if(this.valoresMinimo != null)
                        {
                            if (this.valoresMinimo.PermiteRetirada)
                            {
                                if (this.TotalPedido >= this.valoresMinimo.ValorMinRetirada)
                                {
                                    // Sets the static flag to true, marking the order as a store
                                    // pickup for the checkout page, before checkout starts.
                                    FinalizaPedido_Page.isRetiradaLojaFromFinalizaPedido = true;
                                    this.FinalizaPedido();
                                }
                                else
                                {
                                    DisplayAlert("Atenção", this.GetMensagemValorPedidoNaoAtingido_Retirada(), "Entendi");
                                }
                            }
                            else
                            {
                                DisplayAlert(StorageEmpresa.NomeLoja, "No momento não estamos realizando retirada em loja.", "Ok");
                            }
                        }
                    });
                });
                thread.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Builds the pickup shortfall message from the pickup minimum and the current total, both
        /// formatted with "C" in the current culture.
        /// </summary>
        private string GetMensagemValorPedidoNaoAtingido_Retirada()
        {
            return string.Format("PARA RETIRAR SUA COMPRA NA LOJA\nSeu pedido deve ter o valor mínimo de {0}\n\nNo momento sua compra esta no valor de {1}\n\nAdicione mais produtos ao carrinho para atingir o valor mínimo", this.valoresMinimo.ValorMinRetirada.ToString("C"), this.TotalPedido.ToString("C"));
        }
        private string GetMensagemValorPedidoNaoAtingido_Entrega(decimal valorMinEntrega)
        {
            return string.Format("PARA RECEBER SUA COMPRA EM CASA\nSeu pedido deve ter o valor mínimo de {0}\n\nNo momento sua compra está no valor de {1}\n\nAdicione mais produtos ao carrinho para atingir o valor mínimo", valorMinEntrega.ToString("C"), this.TotalPedido.ToString("C"));
        }

        /// <summary>
        /// Asks the user to confirm store pickup and then starts checkout as a pickup. This path
        /// checks neither the pickup minimum nor PermiteRetirada.
        /// </summary>
        private async void RetiradaMessage_OnAlertYesNo_Clicked()
        {
            string msg = @"Confirma retirar sua compra em loja? 

Sua compra estará disponível para retirada após 3 horas da confirmação do pedido.Você receberá um e - mail confirmando quando a mesma estiver disponível.

Em caso de o horário de retirada ultrapassar o horário de fechamento, você poderá retirar sua compra no dia seguinte. 

Sua compra ficará disponível para retirada até 24 horas após a confirmação da disponibilidade. Após esse prazo será necessário realizar outro pedido.";

            var answer = await DisplayAlert("Retirar em loja", msg, "Sim", "Não");
            if (answer)
            {
                FinalizaPedido_Page.isRetiradaLojaFromFinalizaPedido = true;
                this.FinalizaPedido();
            }
        }

        /// <summary>
        /// If the URL is not absolute, TryCreate leaves uri null and the image source is still
        /// replaced, with a null Uri.
        /// </summary>
        private async void LoadImageAsync(Xamarin.Forms.Image image, string urlImage)
        {
            Uri.TryCreate(urlImage, UriKind.Absolute, out Uri uri);
            image.Source = await Task.Factory.StartNew(() => new UriImageSource { CachingEnabled = false, Uri = uri});
        }

        /// <summary>
        /// Tells whether an offer price really differs from the old price. A null old price, a
        /// product that is not an offer, or an old price that fails to parse after removing "R$"
        /// (parsed in the current culture) all give false.
        /// </summary>
        private bool ValidaOferta()
        {
            try
            {
                if(produto.PrecoAntigo == null)
                {
                    return false;
                }
                else if (produto.IsOferta)
                {
                    return produto.Preco != decimal.Parse(produto.PrecoAntigo.Replace("R$", ""));
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Fills the product dialog in layers. Defaults are reset first. Then a special offer hides
        /// the old price, or a wholesale item in stock shows its wholesale line. A club price below
        /// the normal one then overwrites the same two labels. Last, an old price equal to the
        /// current price hides the old-price block.
        /// </summary>
        private void SetProdutoInDialog()
        {
            Thread thread = new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Club, stock and old-price areas are reset for each product, so values
                        // from the previously opened product do not remain.
                        this.InfoPreco_Clube_Dialog_StackLayout.IsVisible = false;
                        this.Foto_Clube_Image.IsVisible = false;
                        this.Estoque_StackLayout.IsVisible = false;
                        this.Container_PrecoAntigo.IsVisible = this.ValidaOferta();

                        this.Observacao_Dialog_Container.IsVisible = produto.IsObs;
                        this.NomeProduto_Dialog_Label.Text = produto.NomeProduto;
                        this.Descricao_Dialog_Label.Text = produto.Descricao;
                        this.preco_Dialog_Label.Text = ("R$ " + produto.Preco.ToString("N"));
                        this.precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
                        this.Obs_Entry_Dialog.Text = produto.Obs;

                        this.Descricao_Dialog_Label.IsVisible = produto.NomeProduto != produto.Descricao;
                        this.Observacao_Dialog_Container.IsVisible = produto.IsObs;
                        NotaEstoqueBaixo();

                        this.preco_Dialog_Label.TextColor = Color.Blue;
                        this.precoClube_Dialog_Label.TextColor = Color.Red;
                        this.precoClube_Dialog_Label.FontSize = 18;
                        this.preco_Risco_Dialog_Label.IsVisible = false;

                        // Special offers skip the wholesale branch, although the club branch below
                        // still runs.
                        if (produto.IsOfertaEspecial)
                        {
                            this.Container_PrecoAntigo.IsVisible = false;
                        }

                        else if (produto.IsAtacado && produto.Estoque > 0)
                        {
                            this.preco_Dialog_Label.Text = ("R$ " + produto.Preco.ToString("N"));
                            this.preco_Dialog_Label.TextColor = Color.Red;
                            this.clienteClube_Dialog_Label.Text = string.Format("Comprando {0}, ou mais, cada uma sai por:", produto.QuantidadeAtacadoFormatada);
                            this.precoClube_Dialog_Label.Text = ("R$ " + produto.PrecoAtacado.ToString("N"));
                            this.precoClube_Dialog_Label.TextColor = Color.FromHex("#6000a7");

                            this.GerenciarPrecoAtacado_DialogoProduto();

                            this.Container_PrecoAntigo.IsVisible = true;
                            this.InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
                            this.precoAntigo_Dialog_Label.IsVisible = false;
                        }
                        
                        // For a club item, the club labels replace any wholesale text written
                        // above. The club badge is shown even when the club price is not lower.
                        if(produto.IsClube)
                        {
                            if (produto.Preco > produto.PrecoClube && produto.Estoque > 0)
                            {
                                this.precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
                                this.preco_Dialog_Label.Text = ("R$ " + produto.Preco.ToString("N"));
                                // The club name is formatted into the label and the whole text is
                                // upper-cased.
                                this.clienteClube_Dialog_Label.Text = string.Format("Cliente {0} paga", Storage.NomeDoClubeDaEmpresa).ToUpper();
                                this.precoClube_Dialog_Label.Text = ("R$ " + produto.PrecoClube.ToString("N"));
                                this.Container_PrecoAntigo.IsVisible = true;
                                this.InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
                            }


                            this.Foto_Clube_Image.IsVisible = true;
                        }
                        // This check runs after every branch, so an old price equal to the current
                        // price always hides the old-price block.
                        if(produto.Preco == produto.GetPrecoAntigo())
                        {
                            this.Container_PrecoAntigo.IsVisible = false;
                        }

                        // The total is recalculated last, for the price the branches above apply.
                        produto.CalculaPrecoTotal();
                        this.SetProdutoInDialog_QtdPreco();
                    }
                    catch (Exception)
                    {

                    }
                });
            });
            thread.Start();
        }

        /// <summary>
        /// For wholesale items, enlarges the wholesale price and shows the strike-through line over
        /// the normal price once IsPrecoCompraAtacado() reports that the quantity qualifies.
        /// Otherwise both go back to their defaults. Non-wholesale items are left unchanged.
        /// </summary>
        private void GerenciarPrecoAtacado_DialogoProduto()
        {
            if (produto.IsAtacado)
            {
                if(produto.IsPrecoCompraAtacado())
                {
                    this.precoClube_Dialog_Label.FontSize = 22;
                    this.preco_Risco_Dialog_Label.IsVisible = true;
                }
                else
                {
                    this.precoClube_Dialog_Label.FontSize = 18;
                    this.preco_Risco_Dialog_Label.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Shows a low-stock note only when stock is positive and at or below
        /// AppData.QuantidadeMinEstoqueAparecer. With a threshold of 5, stock 3 shows it, while
        /// stock 0 or 6 hides it.
        /// </summary>
        private void NotaEstoqueBaixo()
        {
            this.Estoque_StackLayout.IsVisible = false;
            if (produto != null)
            {
                if (produto.Estoque > 0 && produto.Estoque <= AppData.QuantidadeMinEstoqueAparecer)
                {
                    this.Estoque_StackLayout.IsVisible = true;
                    this.Estoque_Label.Text = $"Temos apenas {produto.EstoqueFormated} no estoque.";
                }
            }
        }
        /// <summary>
        /// Writes the formatted quantity to both quantity labels and the product total with "N"
        /// formatting.
        /// </summary>
        private void SetProdutoInDialog_QtdPreco()
        {
            this.Qtd_Dialog_Label.Text = this.produto.QtdFormated;
            this.PrecoTotal_Dialog_Label.Text = "R$ " + this.produto.PrecoTotal.ToString("N");
            this.Qtd_Add_Dialog_Label.Text = this.produto.QtdFormated;
        }
        /// <summary>
        /// Stores the cart total in TotalPedido, which the pickup and delivery checks compare with
        /// their minimums. Then updates the count and total labels.
        /// </summary>
        private void SetTotalLabel()
        {
            this.TotalPedido = produtoViewModel.GetTotal();
            this.QtdTotal_Label.Text = produtoViewModel.GetQuantidadeProdutos().ToString() + produtoViewModel.QtdFormatedItens;
            this.Total_Label.Text = "R$ " + this.TotalPedido.ToString("N");
        }
        private void SetValues()
        {
            // Setting ItemsSource to null first makes the list rebind even when Produtos is the
            // same collection instance.
            this.Carrinho_ListView.ItemsSource = null;
            this.Carrinho_ListView.ItemsSource = this.produtoViewModel.Produtos;
            
        }
        private void ShowDialogProduto(bool isVisible)
        {
            this.Dialog_infoProduto.IsVisible = isVisible;
        }

        private bool IsDialogVisible()
        {
            return this.Dialog_infoProduto.IsVisible;
        }
        /// <summary>
        /// Shows or hides the progress overlay and starts or stops its spinner together, so they
        /// stay in step.
        /// </summary>
        private void DialogProgress(bool status)
        {
            this.Progress_Dialog.IsVisible = status;
            this.Load_ActivityIndicator.IsRunning = status;
        }

        /// <summary>
        /// Shares a product page link built from the store's SiteUrl and the product's generic and
        /// company ids. A failure of the share call shows an alert.
        /// </summary>
        private async void ShareProduto_OnImageClicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    await new ShareItem().ShareUri($"{StorageEmpresa.SiteUrl}/Produto?codProduto={this.produto.IdProdutoGenerico}&codProdutoEmpresa={this.produto.IdProdEmpresa}");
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

        private void EndrecoEntrega_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            this.AbrirDisplayEndrecosEntrega();
        }

        /// <summary>
        /// Lists the user's addresses in an action sheet. The chosen one becomes
        /// EnderecoSelecionado, is shown on the page and is sent to the server as the main address.
        /// </summary>
        private async void AbrirDisplayEndrecosEntrega()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var btns = this.GetButtonsDisplayActionSheetEnderecos();
                var answer = await DisplayActionSheet("MEUS ENDEREÇOS PARA ENTREGA", null, null, btns);
                // The match is found by text position. If two addresses produce the same text,
                // each matching index is applied in turn and the last one wins.
                for (int i = 0; i < btns.Length; i++)
                {
                    if (answer == btns[i])
                    {
                        // Como cada item do dispalyaction é construido na sequencia a lista de enderecos, quem tiver a mesma posicao, tambem é o memso endereco selecionado
                        EnderecoSelecionado = valoresMinimo.Enderecos[i];
                        SetEnderecoSelecionadoParaVariasCidadesEntrega(EnderecoSelecionado);
                        SetEnderecoPrincipal_WebService(EnderecoSelecionado.EnderecoId);
                    }
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }
        /// <summary>
        /// Builds one button text per address in the same order as valoresMinimo.Enderecos, which
        /// the selection loop depends on. Each text is street, separator, district/city and a
        /// trailing newline, for example "Rua A, 10 - Centro, X\n" on iOS.
        /// </summary>
        private string[] GetButtonsDisplayActionSheetEnderecos()
        {
            string[] enderecos = new string[this.valoresMinimo.Enderecos.Count];
            // iOS uses " - " so each entry stays on one line; other platforms put the second part
            // on a new line.
            string separador = Device.RuntimePlatform == Device.iOS ? " - " : "\n";
            for (int i = 0; i < this.valoresMinimo.Enderecos.Count; i++)
            {
                // DROP DOWN
                enderecos[i] = string.Format("{0}{1}{2}\n",
                this.valoresMinimo.Enderecos[i].EnderecoLogradouroNumero,
                separador,
                this.valoresMinimo.Enderecos[i].EnderecoBairroCidade);
            }

            return enderecos;
        }

        /// <summary>
        /// Posts codEndereco as JSON to Enderecos.svc/setPrincipal while the progress overlay is
        /// shown. With no connection this does nothing and shows no message.
        /// </summary>
        private void SetEnderecoPrincipal_WebService(int idEndereco)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                this.DialogProgress(true);
                try
                {
                    string URL = http.GetUrl("Enderecos.svc/setPrincipal");
                    string data = JsonManager.PostSerialize("codEndereco", idEndereco, typeof(int));

                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(URL), "POST", data);
                    http.proxy.UploadStringCompleted += new System.Net.UploadStringCompletedEventHandler(SetEnderecoPrincipal_UploadStringCompleted);
                }
                catch (Exception)
                {
                    this.DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível definir o endereço como principal.", "Ok");
                }
            }
        }

        /// <summary>
        /// Hides the progress overlay when the upload finishes, whatever the result; the response
        /// is not read.
        /// </summary>
        private void SetEnderecoPrincipal_UploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            this.DialogProgress(false);
        }
        #endregion
    }
}
