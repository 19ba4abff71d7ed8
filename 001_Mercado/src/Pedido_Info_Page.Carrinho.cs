/*
 * Handles the cart side of the order-detail page. It can copy a past order back into the cart, add
 * or update one product through the server, and look up a product summary. It also fills the
 * product dialog and the order fields on screen. Each server call starts with an entry method that
 * shows the progress overlay. A completion handler then reads the "result" field of the JSON
 * reply, updates shared storage such as StoragePedido.IdCarrinho and hides the overlay.
 * Re-ordering chains three requests: copy the old order into the cart, adjust club prices, then
 * download the cart's products. The dialog helpers all read and write the page's produto field.
 */
using Mercado.Models;
using Plugin.Connectivity;
using System;
using System.Net;
using System.Threading;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace Mercado
{
   public partial class Pedido_Info_Page : ContentPage
   {
      #region REFAZER PEDIDO (WEB)

      /// <summary>
      /// Copies the order selected in MeusPedidos_Page into the cart held in
      /// StoragePedido.IdCarrinho. RespostaWeb_RefazerPedido handles the reply and hides the
      /// overlay afterwards.
      /// </summary>
      private void RefazerPedido_Web()
      {
         if (CrossConnectivity.Current.IsConnected)
         {
            // The overlay goes up before the request. If starting the request throws, the catch
            // hides it again.
            DialogProgress(true);
            try
            {
               string server_url = string.Format("Carrinho.svc/addPedidoCarrinhoDifuso?codPedidoCarrinho={0}&codVelhoPedido={1}&codFilial={2}&difuso={3}", StoragePedido.IdCarrinho, MeusPedidos_Page.PedidoResumido.IdPedido, StorageEmpresa.IdFilial, Storage.Difuso);
               http.InicializaGET(server_url, RespostaWeb_RefazerPedido);
            }
            catch (Exception)
            {
               DialogProgress(false);
               DisplayAlert("Atenção", "Não foi possível refazer o pedido.", "Ok");
            }
         }
         else
         {
            DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
         }
      }

      /// <summary>
      /// The server replies with a cart id. A negative value is a failure, zero keeps the current
      /// cart id, and a positive value replaces it. For example, a result of 57 sets IdCarrinho to
      /// 57 before the products are loaded, while a result of 0 leaves the existing id untouched.
      /// </summary>
      private async void RespostaWeb_RefazerPedido(object sender, DownloadStringCompletedEventArgs e)
      {
         try
         {
            int idCarrinho = (int)JsonManager.DeserializeObject<int>(e.Result, "result");

            if (idCarrinho >= 0)
            {
               if (idCarrinho > 0)
               {
                  StoragePedido.IdCarrinho = idCarrinho;
               }

               // Both cart managers are restarted before prices are adjusted and the cart products
               // are downloaded again.
               ManagerCarrinho.StartProdutosAddsCarrinho();
               ManagerControlsCarrinho.Start();
               // The result is false when the user is not in the club or the device is offline.
               // Both branches reload the products; only a successful adjustment sets
               // CadastroCliente_Page.IsUsuarioAtualizado.
               bool is_carrinho_ajuistado = await AjustarPrecosNoCarrino_Web();

               if (is_carrinho_ajuistado)
               {
                  RecuperarProdutosCarrinho_Web();
                  CadastroCliente_Page.IsUsuarioAtualizado = true;
               }
               else
               {
                  RecuperarProdutosCarrinho_Web();
               }
            }
            else
            {
               await DisplayAlert("Atenção", "Não foi possível refazer o pedido.", "Ok");
            }
         }
         catch (Exception)
         {
            await DisplayAlert("Atenção", "Não foi possível refazer o pedido.", "Ok");
         }
         // Runs after the success path, the negative-id path and the catch alike, so the overlay
         // is hidden even when the reply cannot be parsed. The product download started above is
         // still running at this point.
         DialogProgress(false);
      }

      /// <summary>
      /// Downloads the products of the cart, using StoragePedido.IdCarrinho as the order code. It
      /// builds the absolute URL with http.GetUrl and drives http.proxy directly instead of
      /// InicializaGET. It shows no overlay, and any exception while starting the request is
      /// ignored.
      /// </summary>
      private void RecuperarProdutosCarrinho_Web()
      {
         if (CrossConnectivity.Current.IsConnected)
         {
            try
            {
               string server_url = http.GetUrl(string.Format("Carrinho.svc/getProdutosCarrinhoDisufo?codPedido={0}&Difuso={1}", StoragePedido.IdCarrinho, Storage.Difuso));
               http.CreateWebClientGET();
               http.proxy.DownloadStringAsync(new Uri(server_url));
               http.proxy.DownloadStringCompleted += RespostaWeb_RecuperaProdutosCarrinho;
            }
            catch (Exception)
            {

            }
         }
         else
         {
            DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
         }
      }

      /// <summary>
      /// A null list leaves the page where it is without any message. A non-null list, even an
      /// empty one, sets IsNewPedido, hands the items to AppData, returns to the root page and then
      /// shows a confirmation titled with the store name.
      /// </summary>
      private async void RespostaWeb_RecuperaProdutosCarrinho(object sender, DownloadStringCompletedEventArgs e)
      {
         try
         {
            ObservableCollection<EntidadeProdutoCarrinho> produtosCarrinho = JsonManager.DeserializeObject<ObservableCollection<EntidadeProdutoCarrinho>>(e.Result, "result") as ObservableCollection<EntidadeProdutoCarrinho>;
            if (produtosCarrinho != null)
            {
               IsNewPedido = true;
               AppData.CastEndAddCarrinho(produtosCarrinho);
               await Navigation.PopToRootAsync();
               await DisplayAlert(StorageEmpresa.NomeLoja, "Produtos adicionados ao carrinho.", "Ok");
            }
         }
         catch (Exception)
         {

         }
      }

      #endregion REFAZER PEDIDO (WEB) END

      #region ADICIONAR E ATUALIZAR PRODUTO (WEB)

      /// <summary>
      /// Sends the current produto, packed by GetDCProdutoPedido, as JSON under the key
      /// "produtoPedido". The reply handler stores the cart id the server returns.
      /// </summary>
      private void AdicionarProdutoCarrinho_Web()
      {
         if (CrossConnectivity.Current.IsConnected)
         {
            DialogProgress(true);
            try
            {
               string url = "Carrinho.svc/adicionaProdutoCarrinho";
               string json = JsonManager.PostSerialize("produtoPedido", GetDCProdutoPedido(), typeof(DCProdutoPedido));
               http.InicializaPOST(url, json, RespostaWeb_AdicionaProdutoCarrinho);
            }
            catch (Exception)
            {
               DialogProgress(false);
               DisplayAlert("Atenção", "Não foi possível adicionar o produto ao carrinho.", "Ok");
            }
         }
         else
         {
            DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
         }
      }

      /// <summary>
      /// The parsed result is stored as the cart id without any check, before the local cart is
      /// updated. A reply that cannot be parsed shows an alert and leaves the local cart unchanged,
      /// and the overlay is hidden in both cases.
      /// </summary>
      private void RespostaWeb_AdicionaProdutoCarrinho(object sender, UploadStringCompletedEventArgs e)
      {
         try
         {
            int idCarrinho = (int)JsonManager.DeserializeObject<int>(e.Result, "result");
            StoragePedido.IdCarrinho = idCarrinho;
            CallbackAddOrUpdateProduto();
         }
         catch (Exception)
         {
            DisplayAlert("Atenção", "Não foi possível adicionar o produto ao carrinho.", "Ok");
         }
         DialogProgress(false);
      }

      /// <summary>
      /// Sends the same request body as adding a product. The reply is a boolean rather than a cart
      /// id, so StoragePedido.IdCarrinho stays as it is.
      /// </summary>
      private void AtualizarProdutoCarrinho_Web()
      {
         if (CrossConnectivity.Current.IsConnected)
         {
            DialogProgress(true);
            try
            {
               string url = "Carrinho.svc/AtualizaQuantidadeCarrinho";
               string json = JsonManager.PostSerialize("produtoPedido", GetDCProdutoPedido(), typeof(DCProdutoPedido));
               http.InicializaPOST(url, json, RespostaWeb_AtualizaProdutoCarrinho);
            }
            catch (Exception)
            {
               DialogProgress(false);
               DisplayAlert("Atenção", "Não foi possível atualizar o produto no carrinho.", "Ok");
            }
         }
         else
         {
            DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
         }
      }

      /// <summary>
      /// Only a true result reaches CallbackAddOrUpdateProduto. A false result and a parse failure
      /// both show the same alert.
      /// </summary>
      private void RespostaWeb_AtualizaProdutoCarrinho(object sender, UploadStringCompletedEventArgs e)
      {
         try
         {
            bool resultado = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
            if (resultado)
            {
               CallbackAddOrUpdateProduto();
            }
            else
            {
               DisplayAlert("Atenção", "Não foi possível atualizar o produto no carrinho.", "Ok");
            }
         }
         catch (Exception)
         {
            DisplayAlert("Atenção", "Não foi possível atualizar o produto no carrinho.", "Ok");
         }
         DialogProgress(false);
      }

      #endregion ADICIONAR E ATUALIZAR PRODUTO (WEB) END

      #region RECUPERA PRODUTOS AO ABRIR O CARRINHO (WEB)

      /// <summary>
      /// Returns true only when the user is in the club, the device is online and the server's
      /// ajustaPrecoDeCompra reply is true. In every other case it returns false without sending a
      /// request.
      /// </summary>
      private async Task<bool> AjustarPrecosNoCarrino_Web()
      {
         if (Storage.IsUsuarioParticipaClube && CrossConnectivity.Current.IsConnected)
            return await http.GetBoolHttpAsync(string.Format("Carrinho.svc/ajustaPrecoDeCompra?codPedidoCarrinho={0}&codFilial={1}&isClienteParticipaClube={2}", StoragePedido.IdCarrinho, StorageEmpresa.IdFilial, Storage.IsUsuarioParticipaClube));
         return false;

      }

      /// <summary>
      /// Looks up the summary of a generic product within the current company. The reply updates
      /// produto.IdProdEmpresa and the description label. Offline, nothing happens and no alert is
      /// shown. The background thread only posts the work back to the main thread, so the request
      /// itself is started from the UI thread.
      /// </summary>
      public void GetProdutoResumido_Web(long idProdutoGenerico)
      {
         if (CrossConnectivity.Current.IsConnected)
         {
            new Thread(() =>
            {
               Device.BeginInvokeOnMainThread(() =>
               {
                  try
                  {
                     string server_url = http.GetUrl(string.Format("Produtos.svc/getProdutoResumido?codProdGenerico={0}&codEmpresa={1}", idProdutoGenerico, StorageEmpresa.IdEmpresa));
                     http.CreateWebClientGET();
                     http.proxy.DownloadStringAsync(new Uri(server_url));
                     http.proxy.DownloadStringCompleted += RespostaWeb_GetProdutoResumido;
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
      /// Parsing and the label updates are posted to the main thread because they touch UI
      /// controls.
      /// </summary>
      private void RespostaWeb_GetProdutoResumido(object sender, DownloadStringCompletedEventArgs e)
      {
         new Thread(() =>
         {
            Device.BeginInvokeOnMainThread(() =>
            {
               try
               {
                  EntidadeProdutoResumido produto_resumido = JsonManager.DeserializeObject<EntidadeProdutoResumido>(e.Result, "result") as EntidadeProdutoResumido;
                  if (produto_resumido != null)
                  {
                     this.produto.IdProdEmpresa = produto_resumido.IdProdutoEmpresa;
                     // The names are compared ignoring case and surrounding spaces. For example,
                     // "Arroz 5kg " and "ARROZ 5KG" count as equal, so the label is hidden. A
                     // different description is shown in the label instead.
                     if (this.produto.NomeProduto.ToUpper().Trim() != produto_resumido.DescricaoProduto.ToUpper().Trim())
                     {
                        Descricao_Dialog_Label.IsVisible = true;
                        Descricao_Dialog_Label.Text = produto_resumido.DescricaoProduto;
                     }
                     else
                     {
                        Descricao_Dialog_Label.IsVisible = false;
                     }
                  }
               }
               catch (Exception)
               {

               }
            });
         })
         { IsBackground = true }.Start();
      }


      #endregion RECUPERA PRODUTO (WEB) END

      #region FUNÇÕES GERAIS

      private bool IsDialogoVisivel()
      {
         return Dialog_infoProduto.IsVisible;
      }

      private void SetVisibilidadeDialogoProduto(bool valor)
      {
         Dialog_infoProduto.IsVisible = valor;
      }

      /// <summary>
      /// Fills the product dialog from produto. Every element that is shown conditionally is reset
      /// first, so nothing carries over from the product shown before. The code then branches on
      /// special offer, wholesale or club, and the special offer wins when several flags are set.
      /// </summary>
      private void SetProdutoNoDialogo()
      {
         Foto_Clube_Image.IsVisible = false;
         Estoque_StackLayout.IsVisible = false;
         FotoProduto_Dialog_image.Source = null;
         // Source is first set to null so that setting it again with caching turned off reloads
         // the picture, even when the URL is the same as before. An empty or non-absolute UrlFoto
         // leaves the image empty.
         if (Uri.TryCreate(produto.UrlFoto.Replace("app", "site"), UriKind.Absolute, out Uri urlFoto))
            FotoProduto_Dialog_image.Source = new UriImageSource { CachingEnabled = false, Uri = urlFoto };
         NomeProduto_Dialog_Label.Text = produto.NomeProduto;
         Descricao_Dialog_Label.Text = produto.Descricao;
         preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
         precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
         Obs_Entry_Dialog.Text = produto.Obs;
         // This comparison is exact and case-sensitive, unlike the one in
         // RespostaWeb_GetProdutoResumido.
         Descricao_Dialog_Label.IsVisible = produto.NomeProduto != produto.Descricao ? true : false;
         Container_PrecoAntigo.IsVisible = !string.IsNullOrEmpty(produto.PrecoAntigo);
         Observacao_Dialog_Container.IsVisible = produto.IsObs;
         InfoPreco_Clube_Dialog_StackLayout.IsVisible = false;
         preco_Dialog_Label.TextColor = Color.Blue;
         precoClube_Dialog_Label.TextColor = Color.Red;
         precoClube_Dialog_Label.FontSize = 18;
         preco_Risco_Dialog_Label.IsVisible = false;


         // Because this is an else-if chain, a product flagged both IsOfertaEspecial and IsAtacado
         // gets only the special-offer treatment.
         if (produto.IsOfertaEspecial)
         {
            Container_PrecoAntigo.IsVisible = false;
         }
         else
         if (produto.IsAtacado)
         {
            // The wholesale panel reuses the club labels. precoClube_Dialog_Label shows the
            // wholesale unit price in purple and the regular price turns red. A wholesale product
            // with no stock keeps the default layout.
            if (produto.Estoque > 0)
            {
               preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
               preco_Dialog_Label.TextColor = Color.Red;
               clienteClube_Dialog_Label.Text = string.Format("Comprando {0}, ou mais, cada uma sai por:", produto.QuantidadeAtacadoFormatada);
               precoClube_Dialog_Label.Text = "R$ " + produto.PrecoAtacado.ToString("N");
               precoClube_Dialog_Label.TextColor = Color.FromHex("#6000a7");

               GerenciarPrecoAtacado_DialogoProduto();

               Container_PrecoAntigo.IsVisible = true;
               InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
               precoAntigo_Dialog_Label.IsVisible = false;
            }
         }
         else if (produto.IsClube)
         {
            // The club price panel appears only when the club price is lower than the regular
            // price and there is stock. For example, Preco 10.00 with PrecoClube 8.50 shows the
            // club line, while equal prices hide it. The club image is shown for every club
            // product either way.
            if (produto.Preco > produto.PrecoClube && produto.Estoque > 0)
            {
               precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
               preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
               clienteClube_Dialog_Label.Text = string.Format("Cliente {0} paga", Storage.NomeDoClubeDaEmpresa).ToUpper();
               precoClube_Dialog_Label.Text = "R$ " + produto.PrecoClube.ToString("N");
               Container_PrecoAntigo.IsVisible = true;
               InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
            }
            Foto_Clube_Image.IsVisible = true;
         }

         // This check runs after the branches above, so the old-price container is hidden when the
         // price equals the old price or there is no stock, even if a branch made it visible.
         if (produto.Preco == produto.GetPrecoAntigo() || produto.Estoque <= 0)
         {
            Container_PrecoAntigo.IsVisible = false;
         }

         // These two calls run last, so the stock note and the totals reflect the quantity
         // currently in produto.
         NotaEstoqueBaixoNoDialogo();
         SetPrecoTotalPelaQuantidade_Dialogo();
      }

      /// <summary>
      /// When produto.IsPrecoCompraAtacado() is true, the wholesale price grows from 18 to 22 and
      /// the struck-through price label is shown. Otherwise both go back to their defaults.
      /// </summary>
      private void GerenciarPrecoAtacado_DialogoProduto()
      {
         if (produto.IsAtacado)
         {
            if (produto.IsPrecoCompraAtacado())
            {
               precoClube_Dialog_Label.FontSize = 22;
               preco_Risco_Dialog_Label.IsVisible = true;
            }
            else
            {
               precoClube_Dialog_Label.FontSize = 18;
               preco_Risco_Dialog_Label.IsVisible = false;
            }
         }
      }

      private void SetPrecoTotalPelaQuantidade_Dialogo()
      {
         Qtd_Dialog_Label.Text = produto.QtdFormated;
         PrecoTotal_Dialog_Label.Text = "R$ " + produto.PrecoTotal.ToString("N");
         Qtd_Add_Dialog_Label.Text = produto.QtdFormated;
      }

      /// <summary>
      /// Garante que a quantidade do produto não ultrapasse a quantidade máxima permitida por cliente
      /// </summary>
      private void GerenciaQuantidadeMaximaPorCliente()
      {
         // A QuantPorCliente of zero or less means there is no limit. For example, with a limit of
         // 3 and a Qtd of 5, Qtd becomes 3.
         if (produto != null && produto.QuantPorCliente > 0)
         {
            if (produto.Qtd > produto.QuantPorCliente)
            {
               produto.Qtd = produto.QuantPorCliente;
            }
         }
      }

      /// <summary>
      /// Exibe no diálogo o aviso de estoque baixo quando o estoque do produto está abaixo do mínimo configurado
      /// </summary>
      private void NotaEstoqueBaixoNoDialogo()
      {
         Estoque_StackLayout.IsVisible = false;
         // Products with no stock never show the note. For example, with a minimum of 5, an
         // Estoque of 3 shows it and an Estoque of 6 does not.
         if (produto != null && produto.Estoque > 0)
         {
            if (produto.Estoque <= AppData.QuantidadeMinEstoqueAparecer)
            {
               Estoque_StackLayout.IsVisible = true;
               Estoque_Label.Text = string.Format("Temos apenas {0} no estoque.", produto.EstoqueFormated);
               return;
            }
         }
      }

      /// <summary>
      /// Para itens de estoque, esta função se certifica que não será adicionado produtos acima da disponibilidade em estoque.
      /// Caso ela encontre esta inconformidade, a 'Qtd' do produto será configurada com o valor disponivel em estoque.
      /// </summary>
      /// <returns>Caso seja gerenciavel pelo estoque a resposta é "TRUE" se tem estoque recíproco a Qtd solicitada.</returns>
      private bool IsProdutoTemEstoquePelaQuantidadeAdicionada()
      {
         // For products sold in grams, Qtd plus one GramagemPadrao step is divided by 1000 and
         // must stay below Estoque. For example, Qtd 500 with a step of 250 and Estoque 1.0 gives
         // 0.75 and returns true. Qtd 800 gives 1.05, so Qtd is set to 1000 and the method returns
         // false.
         if (produto.UnMedida == "g")
         {
            if (((produto.Qtd + produto.GramagemPadrao) / 1000.0M) < produto.Estoque)
               return true;

            produto.Qtd = Decimal.ToInt32(produto.Estoque * 1000.0M);
            return false;
         }
         // Other units use a strict less-than test, so a Qtd equal to the stock returns false and
         // Qtd is left unchanged.
         return produto.Qtd < produto.Estoque;
      }

      private DCProdutoFavorito GetDCProdutoFavorito()
      {
         DCProdutoFavorito _DCProdutoFavorito = new DCProdutoFavorito
         {
            IdUsuario = StorageUsuario.GetUserId(),
            IdProdutoEmpresa = (int)produto.IdProdEmpresa
         };
         return _DCProdutoFavorito;
      }

      /// <summary>
      /// Builds the body sent by both add and update. The cart id is read at call time, so it is
      /// whatever id the last add reply stored.
      /// </summary>
      private DCProdutoPedido GetDCProdutoPedido()
      {
         DCProdutoPedido _DCProdutoPedido = new DCProdutoPedido
         {
            IdPedido = StoragePedido.IdCarrinho,
            IdFilial = StorageEmpresa.IdFilial,
            IdUsuario = StorageUsuario.GetUserId(),
            IdProdutoEmpresa = produto.IdProdEmpresa,
            PrecoCompra = produto.PrecoCompra,
            ValorEconomiaClube = produto.GetValorEconomiaClube(),
            Quantidade = produto.GetQtd(),
            Observacao = produto.Obs,
            Dipositivo = FinalizaPedido_Page.GetTipoDispositivo()
         };
         return _DCProdutoPedido;
      }

      private DCCancelamentoPedido GetDCCancelamentoPedido(string motivo)
      {
         DCCancelamentoPedido dCCancelamentoPedido = new DCCancelamentoPedido
         {
            CodPedido = MeusPedidos_Page.PedidoResumido.IdPedido,
            MensagemMotivo = motivo
         };

         return dCCancelamentoPedido;
      }

      /// <summary>
      /// Counts the products in PedidoCompleto whose Estoque is zero or less. It returns 0 when the
      /// order or its list is null.
      /// </summary>
      private int GetQuantidadeDeProdutosSemEstoque()
      {
         int qdt = 0;
         try
         {
            if (this.PedidoCompleto != null && this.PedidoCompleto.Produtos != null)
            {
               for (int i = 0; i < this.PedidoCompleto.Produtos.Count; i++)
               {
                  if (this.PedidoCompleto.Produtos[i].Estoque <= 0)
                  {
                     qdt++;
                  }
               }
            }
         }
         catch (Exception) { }
         return qdt;
      }

      /// <summary>
      /// The status text and colour come from MeusPedidos_Page.PedidoResumido; every other value
      /// comes from pedido.
      /// </summary>
      private void SetDadosPedidoNosCampos(EntidadePedidoCompleto pedido)
      {
         Situacao_label.Text = MeusPedidos_Page.PedidoResumido.NomeStatusPedido;
         Situacao_label.TextColor = MeusPedidos_Page.PedidoResumido.CorStatusPedido;
         TaxaEntregaOuRetirada_Titulo_label.Text = "Taxa de " + (pedido.IsRetirarLoja ? "retirada" : "entrega");
         Data_label.Text = pedido.DataPedido;

         // A status of -1 with a non-empty reason shows the cancellation panel.
         if (pedido.StatusPedido == (int)StatusPedido.Cancelado && !string.IsNullOrEmpty(pedido.MotivoCancelamento))
         {
            MotivoCancelamento_StackLayout.IsVisible = true;
            MotivoCancelamento_Valor_label.Text = pedido.MotivoCancelamento;
         }

         ValorTotalSuaCompra_label.Text = pedido.TotalCompra;
         TaxaEntrega_label.Text = pedido.TaxaEntregaOuRetirada;
         GerenciaVoucherResumido(pedido);
         ValorTotalGeral_label.Text = pedido.TotalPedido;
         FormaPagamento_label.Text = pedido.FormaPagamento;
         IsRetirarLoja_label.Text = pedido.IsRetirarLoja ? "Retirada em Loja" : "Entrega em domicílio";
      }

      /// <summary>
      /// Both voucher elements are hidden first, and each is shown again only when its text is
      /// non-empty. This keeps a previous order's voucher from staying on screen.
      /// </summary>
      private void GerenciaVoucherResumido(EntidadePedidoCompleto pedido)
      {
         CupomDesconto_StackLayout.IsVisible = false;
         CupomDesconto_Mensagem_label.IsVisible = false;
         if (pedido.ValorResultadoVoucher != null && pedido.ValorResultadoVoucher.Length > 0)
         {
            CupomDesconto_Valor_label.Text = pedido.ValorResultadoVoucher;
            CupomDesconto_StackLayout.IsVisible = true;
         }
         if (pedido.MensagemResultadoVoucher != null && pedido.MensagemResultadoVoucher.Length > 0)
         {
            CupomDesconto_Mensagem_label.Text = pedido.MensagemResultadoVoucher;
            CupomDesconto_Mensagem_label.IsVisible = true;
         }
      }

      private void SetProdutosNoControleListView()
      {
         if (PedidoCompleto.Produtos != null)
         {
            // Setting the source to null first makes the ListView rebind even when the same
            // collection instance is assigned again.
            Produtos_ListView.ItemsSource = null;
            Produtos_ListView.ItemsSource = PedidoCompleto.Produtos;
         }
      }

      /// <summary>
      /// Offline, the icon is left as it was and an alert is shown instead.
      /// </summary>
      private async void SetIconeFavorito()
      {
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
      /// Builds the display text for each product. TipoUnidade 1 shows units, and TipoUnidade 2
      /// shows the quantity times 1000 in grams, so 0.35 becomes "350g". Any other type keeps its
      /// Qtd text. Total uses the currency format of the current culture.
      /// </summary>
      private void TrataDadosListPedidoCompleto(EntidadePedidoCompleto pedidoCompleto)
      {
         foreach (EntidadeProdutoCarrinho prod in pedidoCompleto.Produtos)
         {
            if (prod.TipoUnidade == 1)
            {
               prod.Qtd = string.Format("{0:0.##} Un", prod.Quantidade);
            }
            else if (prod.TipoUnidade == 2)
            {
               prod.Qtd = string.Format("{0:0.##}g", prod.Quantidade * 1000);
            }
            prod.Total = (prod.Quantidade * prod.Preco).ToString("C");
         }
      }

      /// <summary>
      /// True only when the order has at least one product in stock. For example, 4 products with 4
      /// out of stock gives false, and a null order also gives false.
      /// </summary>
      private bool IsNemTodosProdutosPedidoEstaoSemEstoque(int quantidadeSemEstoque)
      {
         return this.PedidoCompleto != null && this.PedidoCompleto.Produtos != null && this.PedidoCompleto.Produtos.Count != quantidadeSemEstoque;
      }

      private void DialogProgress(bool status)
      {
         Progress_Dialog.IsVisible = status;
         Load_ActivityIndicator.IsRunning = status;
      }

      #endregion FUNÇÕES GERAIS END

      #region EVENTOS DE CLICK

      void RemoveProduto_OnImageClicked()
      {
         OnAlertYesNoClicked();
      }

      /// <summary>
      /// Runs on the main thread through a posted background thread. It records the quantity as
      /// Qtd_Anterior, recalculates the total, adds the product to ManagerCarrinho and closes the
      /// dialog. On Android it also shows a toast.
      /// </summary>
      void CallbackAddOrUpdateProduto()
      {
         new Thread(() =>
         {
            Device.BeginInvokeOnMainThread(() =>
            {
               produto.Qtd_Anterior = produto.Qtd;
               produto.CalculaPrecoTotal();
               ManagerCarrinho.AddProdutoCarrinho(produto);
               SetVisibilidadeDialogoProduto(false);

               if (Device.RuntimePlatform == Device.Android)
               {
                  DependencyService.Get<IManagerToast>(DependencyFetchTarget.GlobalInstance).
                     MessageToastShow("ITEM ADICIONADO AO CARRINHO", false);
               }
            });
         })
         { IsBackground = true }.Start();
      }

      /// <summary>
      /// Returns true when the cart already holds an item with the same IdProdEmpresa as produto.
      /// It stops at the first match.
      /// </summary>
      private bool IsTemProdutosNoCarrinho()
      {
         bool result = false;
         foreach (Produto _produto in ManagerCarrinho.produtoViewModel_Carrinho.Produtos)
         {
            if (_produto.IdProdEmpresa == produto.IdProdEmpresa)
            {
               result = true;
               break;
            }
         }
         return result;
      }

      #endregion EVENTOS DE CLICK END
   }
}
