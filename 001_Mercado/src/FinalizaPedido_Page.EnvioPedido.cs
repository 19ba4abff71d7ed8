/*
 * Runs the checkout page's final steps: it validates the order comment, saves or clears stored
 * card data, builds and encrypts a card payment payload, lets the customer choose what to do if a
 * product is missing through a two-level action sheet, and calls the server to submit the order,
 * fetch the delivery fee, send a comment and check the voucher module. The order and comment
 * submissions build their URL from the page's shared http field and then replace it with a new
 * BaseServer; the delivery-fee request reuses whatever instance is already there. Server replies
 * arrive as WebClient completion events. Each handler starts a thread whose only job is to post
 * the real work to the main thread, where controls are updated and alerts are shown. A successful
 * order reply clears the cart and zeroes StoragePedido.IdCarrinho, and later requests read that
 * value.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class FinalizaPedido_Page : ContentPage
    {
        /// <summary>
        /// Returns true only when the trimmed text has at least three characters, so null, "" and "
        /// ab " all show the alert and return false. The alert is not awaited, so false comes back
        /// while the alert is still on screen.
        /// </summary>
        bool ValidaComentarioPedido()
        {
            if (ComentarioPedidoRealizado_Entry.Text != null)
            {
                if (ComentarioPedidoRealizado_Entry.Text.Trim().Length >= 3)
                {
                    return true;
                }
                else
                {
                    DisplayAlert("Atenção", "Seu comentário deve conter ao menos uma palavra.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Atenção", "Seu comentário deve conter ao menos uma palavra.", "Ok");
            }

            return false;
        }

        /// <summary>
        /// Pops back to the root page. It is also called directly with null arguments once a
        /// comment has been accepted.
        /// </summary>
        private async void Home_Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

        private async void IrParaHomeApp_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

        /// <summary>
        /// While the Horario_viewCell field is null, showing the cell forwards to
        /// Horario_ViewCell_Tapped with the same sender and args, so the tap logic runs without a
        /// tap.
        /// </summary>
        private void ViewCell_Appearing(object sender, EventArgs e)
        {
            if (Horario_viewCell == null)
            {
                Horario_ViewCell_Tapped(sender, e);
            }
        }

        /// <summary>
        /// Encrypts the card with GetDadosCartaoCriptografado before storing it, so StorageCartao
        /// holds encrypted values that SetDadosStorageCartao_Controles later decrypts. Only the
        /// number, holder name and validity are stored; the CV is not. A null card does nothing.
        /// Any exception is swallowed, so storage can be left partly written.
        /// </summary>
        private void GerenciarSalvaDadosCartaoStorage(EntidadeDadosCartaoCredito dadosCartao)
        {
            try
            {
                if (dadosCartao != null)
                {
                    dadosCartao = dadosCartao.GetDadosCartaoCriptografado();

                    if (IsSalvarDadosCartao_Switch.IsToggled)
                    {
                        StorageCartao.Numero = dadosCartao.NumeroCartao;
                        StorageCartao.NomeTitular = dadosCartao.NomeCartao;
                        StorageCartao.DataValidade = dadosCartao.ValidadeCartao;
                    }
                    else
                    {
                        // Deleta dados
                        StorageCartao.DeletarDadosCartao();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A null result from Descriptografar becomes an empty string, so the Length checks in
        /// SetDadosStorageCartao_Controles never see null.
        /// </summary>
        private string DescriptofrafarDadosCartao(string texto)
        {
            return Criptografia.Descriptografar(texto) ?? "";
        }

        /// <summary>
        /// When saving is on, fills the three fields from storage and focuses the first empty one,
        /// in the order number, holder, validity. If all three are filled, focus moves to the
        /// security code, which is never stored. When saving is off, focus goes to the card number.
        /// </summary>
        private void SetDadosStorageCartao_Controles()
        {
            if (StorageCartao.IsSalvarDados)
            {
                NumeroCartao_Entry.Text = DescriptofrafarDadosCartao(StorageCartao.Numero);
                NomeTitularCartao_Entry.Text = DescriptofrafarDadosCartao(StorageCartao.NomeTitular);
                DataValidadeCartao_Entry.Text = DescriptofrafarDadosCartao(StorageCartao.DataValidade);
                IsSalvarDadosCartao_Switch.IsToggled = true;

                if (NumeroCartao_Entry.Text.Length == 0)
                {
                    NumeroCartao_Entry.Focus();
                    return;
                }
                else if (NomeTitularCartao_Entry.Text.Length == 0)
                {
                    NomeTitularCartao_Entry.Focus();
                    return;
                }
                else if (DataValidadeCartao_Entry.Text.Length == 0)
                {
                    DataValidadeCartao_Entry.Focus();
                    return;
                }

                CodigoSeguranca_Entry.Focus();
            }
            else
            {
                NumeroCartao_Entry.Focus();
            }
        }

        /// <summary>
        /// Sends nothing when IsDadosCartaoValido is false. The entity is kept in the dadosCartao
        /// field. It is serialized to JSON and the whole JSON string is encrypted before it is
        /// passed to EfetuaPagamentoOnline_Web.
        /// </summary>
        private void RealizarPagamentoOnline_ButtonClicked(object sender, EventArgs e)
        {
            if (IsDadosCartaoValido())
            {
                dadosCartao = GetEntidadeDadosCartaoCredito();
                string dados = JsonManager.PostSerialize(dadosCartao);
                string dadosCript = Criptografia.Criptografar(dados);

                EfetuaPagamentoOnline_Web(dadosCript);

            }
        }

        /// <summary>
        /// Takes the ids from storage and the card details from the entries, with a single
        /// installment "1" and billing address 0. TotalLiquido is TotalGeral minus DescontoVoucher,
        /// for example 120.00 - 20.00 = 100.00. The card number loses all spaces ("4111 1111"
        /// becomes "41111111") and the holder name is upper-cased. A null entry Text would throw
        /// here.
        /// </summary>
        private EntidadeDadosCartaoCredito GetEntidadeDadosCartaoCredito()
        {
            return new EntidadeDadosCartaoCredito()
            {
                CodPedido = StoragePedido.IdCarrinho,
                CodEmpresa = StorageEmpresa.IdEmpresa,
                CodCliente = StorageUsuario.GetUserId(),
                CodEnderecoCobranca = 0,
                Parcelamento = "1",
                TotalLiquido = TotalGeral - DescontoVoucher,
                CodOperadora = pagamentoOnlineSelecionado.IdOperadoraCartao,

                NumeroCartao = NumeroCartao_Entry.Text.Replace(" ", "").Trim(),
                NomeCartao = NomeTitularCartao_Entry.Text.Trim().ToUpper(),
                ValidadeCartao = DataValidadeCartao_Entry.Text,
                CV = CodigoSeguranca_Entry.Text.Trim()
            };
        }

        /// <summary>
        /// Writes the switch value to storage at once, so SetDadosStorageCartao_Controles reads it
        /// the next time the page fills its fields.
        /// </summary>
        private void IsSalvarDadosCartao_Switch_Toggled(object sender, ToggledEventArgs e)
        {
            StorageCartao.IsSalvarDados = e.Value;
        }

        /// <summary>
        /// City 0 passes because no address has been chosen. Otherwise it recomputes TotalCompra
        /// from the cart and looks up the city's minimum; with a minimum of 50 and a total of 49.90
        /// it returns false. ValorMinimiCompraEnderecoSelecionado is updated only when the city is
        /// found. A missing city returns false.
        /// </summary>
        public bool IsValorMinimoPeditoAtingidoPeloEnderecoSelecionado(int idCidade)
        {
            if (idCidade == 0)
            {
                //se não tem endereço então não tem como atribuir ele a minimo do pedido
                return true;
            }
            try
            {
                TotalCompra = ManagerCarrinho.produtoViewModel_Carrinho.GetTotal();

                var minCompra = CarrinhoCompras_Page.ValorMinimiCompraCidadeEntrega
                    .FirstOrDefault(v => v.IdCidade == idCidade);

                if (minCompra != null)
                {
                    ValorMinimiCompraEnderecoSelecionado = minCompra.ValorMinimoCompra;
                    return TotalCompra >= minCompra.ValorMinimoCompra;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception) { }

            // Reached only when the cart total or the lookup throws, and in that case the order is
            // allowed.
            return true;
        }

        private void Msg_CasoFalteProdutoQueFazer_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            MensagemCasoFalteProdutoDoPedido();
        }

        /// <summary>
        /// A null id makes IsMensagemCasoFalteProdutoDoPedidoSelecionada return false until a new
        /// option is chosen.
        /// </summary>
        private void ResetarDadosCasoFalteProdutoDoPedido()
        {
            IdMensagemCasoFalteItemPedido = null;
            Msg_CasoFalteProdutoQueFazer_resumo_label.Text = "Toque aqui para escolher";
        }

        /// <summary>
        /// The progress dialog covers only the fetch. The action sheet has no cancel or destroy
        /// button and returns the chosen text, or null when dismissed. The choice is matched back
        /// to the list by its Mensagem text. A leaf option sets the id and the summary label; an
        /// option with SupItens opens the second level instead.
        /// </summary>
        async void MensagemCasoFalteProdutoDoPedido()
        {
            DialogProgress(true);

            var mensagens = await GetListaCasoFalteProduto();
            var mensagensCasoFalteProdutoArray = ConverteMensagensCasoFalteProdutoParaArray(mensagens);

            DialogProgress(false);

            var opcaoEscolhida = await DisplayActionSheet("SE NÃO TIVER ALGUM PRODUTO?", null, null, mensagensCasoFalteProdutoArray);

            if (opcaoEscolhida != null && opcaoEscolhida.Length > 0)
            {
                //Localiza escolha feita pelo cliente na lista da api
                foreach (var item in mensagens)
                {
                    if (item.Mensagem == opcaoEscolhida)
                    {
                        //opções do caso falte
                        if (item.SupItens == null)
                        {
                            IdMensagemCasoFalteItemPedido = item.Id;
                            Msg_CasoFalteProdutoQueFazer_resumo_label.Text = opcaoEscolhida;
                        }
                        else
                        {
                            //abre os sub itens
                            SubMensagemCasoFalteProdutoDoPedido(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the previous choice before showing the sub-options, so dismissing this second
        /// sheet leaves nothing selected. With Mensagem "X", Complemento "Y" and a chosen
        /// sub-option "Z", the title is "X Y?" and the label becomes "X Y Z".
        /// </summary>
        async void SubMensagemCasoFalteProdutoDoPedido(EntidadeMensagemCasoFalteProduto itemSelecionado)
        {
            if (itemSelecionado != null && itemSelecionado.SupItens != null)
            {
                ResetarDadosCasoFalteProdutoDoPedido();

                var mensagensCasoFalteProdutoArray = ConverteMensagensCasoFalteProdutoParaArray(itemSelecionado.SupItens);

                var opcaoEscolhida = await DisplayActionSheet(itemSelecionado.Mensagem + $" {itemSelecionado.Complemento}?",
                    null, null, mensagensCasoFalteProdutoArray);

                if (opcaoEscolhida != null && opcaoEscolhida.Length > 0)
                {
                    //Localiza escolha feita pelo cliente na lista da api
                    foreach (var item in itemSelecionado.SupItens)
                    {
                        if (item.Mensagem == opcaoEscolhida)
                        {
                            IdMensagemCasoFalteItemPedido = item.Id;
                            Msg_CasoFalteProdutoQueFazer_resumo_label.Text = itemSelecionado.Mensagem +
                                $" {itemSelecionado.Complemento} " + opcaoEscolhida;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any non-null id of zero or more counts as selected; null or a negative id does not.
        /// </summary>
        private bool IsMensagemCasoFalteProdutoDoPedidoSelecionada()
        {
            if (IdMensagemCasoFalteItemPedido != null && IdMensagemCasoFalteItemPedido >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the list order, so the sheet shows the options in the order the API returned them.
        /// The text the sheet returns is matched back to its item through Mensagem.
        /// </summary>
        private string[] ConverteMensagensCasoFalteProdutoParaArray(List<EntidadeMensagemCasoFalteProduto> itens)
        {
            var mensagensArray = new string[itens.Count];

            for (int i = 0; i < itens.Count; i++)
            {
                mensagensArray[i] = itens[i].Mensagem;
            }

            return mensagensArray;
        }

        /// <summary>
        /// Uses a new BaseServer for each call with a relative service path.
        /// </summary>
        async Task<List<EntidadeMensagemCasoFalteProduto>> GetListaCasoFalteProduto()
        {
            return await new BaseServer().GetEntidadeMensagemCasoFalteProdutoAsync("/Pedidos.svc/getMensagemCasoFalteProdutoPedido");
        }

        /// <summary>
        /// The URL is built from the current http before that field is replaced, so http must
        /// already be set when this runs. The order is serialized under the key "dcPedido", and the
        /// completion handler is attached to the new instance's proxy. If building or starting the
        /// request throws, the progress dialog is hidden and an alert is shown. When offline, no
        /// dialog is opened.
        /// </summary>
        private void EnviarPedido_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                try
                {
                    var entity = GetPedido();

                    string url = http.GetUrl("Pedidos.svc/finalizaPedido");
                    string json = JsonManager.PostSerialize("dcPedido", entity, typeof(DCPedidoApp));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(url), "POST", json);
                    http.proxy.UploadStringCompleted += RespostaWeb_EnviarPedido;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível enviar o pedido.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// A reply of zero or more counts as success. The page hides its back button and navigation
        /// bar, shows Concluido_Grid, zeroes the cart quantities and restarts the cart manager. The
        /// cart id is copied into CodigoPedidoRealizado before StoragePedido.IdCarrinho is set to
        /// 0; reversing that order would lose the placed order's id. Reading e.Result throws when
        /// the request failed, and that case falls into the catch alert. The progress dialog is
        /// closed in every case.
        /// </summary>
        private void RespostaWeb_EnviarPedido(object sender, UploadStringCompletedEventArgs e)
        {
            Thread thr = new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // chamada assincrona da api
                        var itemRetorno = (int)JsonManager.DeserializeObject<int>(e.Result, "result");

                        if (itemRetorno >= 0)
                        {
                            MsgAgradece_label.Text = $"O {StorageEmpresa.NomeLoja} agradece a sua preferência!";

                            NavigationPage.SetHasBackButton(this, false);
                            NavigationPage.SetHasNavigationBar(this, false);
                            Concluido_Grid.IsVisible = true;
                            ZerarTodasQuantidadesProdutosCarrinho();
                            ManagerCarrinho.StartProdutosAddsCarrinho();

                            AppData.isFinalizedPedido = true;
                            //variavel guardando o valor do cadrinho realizado
                            CodigoPedidoRealizado = StoragePedido.IdCarrinho;
                            //reset carinho atual
                            StoragePedido.IdCarrinho = 0;
                            ComentarioPedidoRealizado_Entry.Text = "";
                        }
                        else
                        {
                            // A refusal (below 0) is told like a failure, not left silent.
                            DisplayAlert("Atenção", "Não foi possível enviar o pedido.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível enviar o pedido.", "Ok");
                    }

                    DialogProgress(false);
                });

            });

            //Execute Thread
            thr.Start();
        }

        /// <summary>
        /// Needs http and enderecoSelecionado to be set. The query looks like
        /// codPedido=15&amp;codFilial=2&amp;codEnderecoCliente=7, taken from the cart, branch and
        /// address. It reuses the current http instance rather than creating one. When offline it
        /// does nothing and shows no message.
        /// </summary>
        private void RecuperarTaxaEntrega_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                Thread thr = new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string url = http.GetUrl($"Pedidos.svc/getTaxaEntregaPedido?codPedido={StoragePedido.IdCarrinho}&codFilial={StorageEmpresa.IdFilial}&codEnderecoCliente={enderecoSelecionado.EnderecoId}");

                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += RespostaWeb_RecuperarTaxaEntrega;
                        }
                        catch (Exception)
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar a taxa de entrega.", "Ok");
                        }
                    });

                });

                //Configura o Thread A como sendo background;
                //Desta maneira, quando a aplicacao terminar, nao precisamos
                //matar a thread pois como ela eh background o proprio Android vai mata-la.
                thr.IsBackground = true;

                //Execute Thread
                thr.Start();
            }
        }

        /// <summary>
        /// The fee is stored in entidadeTaxaEntrega only when the reply deserializes to a non-null
        /// value. If the exemption rule applies, the server's own title and message are shown. A
        /// null reply or an exception shows the fee alert instead.
        /// </summary>
        private void RespostaWeb_RecuperarTaxaEntrega(object sender, DownloadStringCompletedEventArgs e)
        {
            Thread thr = new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // chamada assincrona da api
                        EntidadeTaxaEntrega retorno = JsonManager.DeserializeObject<EntidadeTaxaEntrega>(e.Result, "result") as EntidadeTaxaEntrega;

                        if (retorno != null)
                        {
                            entidadeTaxaEntrega = retorno;

                            if (entidadeTaxaEntrega.IsRegraIsentaTaxaEntrega)
                            {
                                DisplayAlert(entidadeTaxaEntrega.Ttitulo_IsentaTaxaEntrega, entidadeTaxaEntrega.Mensagem_IsentaTaxaEntrega, "Entendi");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar a taxa de entrega.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar a taxa de entrega.", "Ok");
                    }
                });

            });

            //Configura o Thread A como sendo background;
            //Desta maneira, quando a aplicacao terminar, nao precisamos
            //matar a thread pois como ela eh background o proprio Android vai mata-la.
            thr.IsBackground = true;

            //Execute Thread
            thr.Start();
        }

        /// <summary>
        /// Unlike EnviarPedido_Web, the whole request is posted to the main thread, including
        /// opening the progress dialog. The comment is serialized under the key "comentarioPedido",
        /// and the http field is replaced before posting.
        /// </summary>
        private void EnviarComentarioPedido_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                Thread thr = new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DialogProgress(true);

                        try
                        {
                            string url = http.GetUrl("Pedidos.svc/setComentarioPedido");
                            string json = JsonManager.PostSerialize("comentarioPedido", GetDCComentarioPedido(), typeof(DCComentarioPedido));

                            http = new BaseServer();
                            http.CreateWebClientPOST();
                            http.proxy.UploadStringAsync(new Uri(url), "POST", json);
                            http.proxy.UploadStringCompleted += RespostaWeb_EnviarComentarioPedido;
                        }
                        catch (Exception)
                        {
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível enviar seu cometário.", "Ok");
                        }
                    });

                });

                //Execute Thread
                thr.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// On true, thanks the customer and returns to the root page through Home_Button_Clicked.
        /// The titles "Atenção - 1" (server refused) and "Atenção - 2" (exception) tell the two
        /// failure paths apart. The progress dialog is closed afterwards in every case.
        /// </summary>
        private void RespostaWeb_EnviarComentarioPedido(object sender, UploadStringCompletedEventArgs e)
        {
            Thread thr = new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // chamada assincrona da api
                        var retorno = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");

                        if (retorno)
                        {
                            DisplayAlert(StorageEmpresa.NomeLoja, "Obrigado pelo seu comentário!", "Ok");
                            Home_Button_Clicked(null, null);
                        }
                        else
                        {
                            DisplayAlert("Atenção - 1", "Não foi possível enviar seu cometário.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção - 2", "Não foi possível enviar seu cometário.", "Ok");
                    }

                    DialogProgress(false);
                });

            });

            //Execute Thread
            thr.Start();
        }

        /// <summary>
        /// Shows the voucher panel only when the server returns true for the current company. Any
        /// exception hides the panel.
        /// </summary>
        private async void RecuperarStatusModuloVoucher_Web()
        {
            try
            {
                var server = new BaseServer();

                PainelVoucher_Grid.IsVisible = await server.GetBoolHttpAsync("Empresa.svc/getStatusModuloVoucher?idEmpresa=" + StorageEmpresa.IdEmpresa);
            }
            catch (Exception)
            {
                PainelVoucher_Grid.IsVisible = false;
            }
        }
    }
}
