/*
 * Part of the main page that talks to the store's web services for search suggestions, the
 * discount club, offer sections, single products, the shopping cart, abandoned-cart recovery and
 * delivery cities. Most features come as a pair: a starter checks connectivity, builds a URL from
 * StorageEmpresa and other stored ids, and starts a WebClient call on the shared http object. A
 * RespostaWeb_ handler then deserializes the "result" field and updates controls, the Storage
 * classes or both. Most starters and handlers create a Thread that only posts its body with
 * Device.BeginInvokeOnMainThread, so the real work runs on the UI thread. A starter that shows the
 * progress dialog relies on its handler to close it, except when the request fails to start.
 */
using Mercado.ViewModels;
using Plugin.Connectivity;
using System;
using Xamarin.Forms;
using System.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Mercado.Models;
using Xamarin.Essentials;
using System.Linq;
using System.Net;
using Mercado.DC;

namespace Mercado
{
    public partial class MainPage : ContentPage
    {
        #region RECUPERA AS SUGESTÕES DE PESQUISA

        /// <summary>
        /// Fills the suggestion list under the search bar once the suggestion POST completes.
        /// Reading e.Result throws when the request failed, and that exception lands in the catch
        /// below. When IsMostrarSugestao is false, the grid is hidden directly in this handler
        /// without posting to the main thread.
        /// </summary>
        private void RespostaWeb_RecuperarSugestoesPesquisa(object sender, UploadStringCompletedEventArgs e)
        {
            if (IsMostrarSugestao)
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var result = JsonManager.DeserializeObject<List<EntidadePesquisa>>(e.Result, "result");

                        List<EntidadePesquisa> sugestoes = (List<EntidadePesquisa>)result;
                        if (sugestoes != null)
                        {
                            // A single suggestion that only repeats the typed text, ignoring case,
                            // is not worth showing. For example, typed "arroz" against label
                            // "ARROZ" clears and hides the list. Any other single label is shown.
                            if (sugestoes.Count == 1)
                            {
                                if (Pesquisa_SearchBar.Text.ToUpper() == sugestoes[0].label.ToUpper())
                                {
                                    Sugestao_PalavrasPesquisa_ListView.ItemsSource = null;

                                    ListaSugestoes_Pesquisa_Grid.IsVisible = false;
                                }
                                else
                                {
                                    Sugestao_PalavrasPesquisa_ListView.ItemsSource = sugestoes;

                                    ListaSugestoes_Pesquisa_Grid.IsVisible = true;
                                }
                            }
                            else if (sugestoes.Count > 0)
                            {
                                Sugestao_PalavrasPesquisa_ListView.ItemsSource = sugestoes;

                                ListaSugestoes_Pesquisa_Grid.IsVisible = true;
                            }
                            else
                            {
                                Sugestao_PalavrasPesquisa_ListView.ItemsSource = null;

                                ListaSugestoes_Pesquisa_Grid.IsVisible = false;
                            }
                        }
                        else
                        {
                            ListaSugestoes_Pesquisa_Grid.IsVisible = false;

                            DisplayAlert("Atenção", "Não foi possível realizar a busca de palavras para a pesquisa.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        ListaSugestoes_Pesquisa_Grid.IsVisible = false;

                        DisplayAlert("Atenção", "Não foi possível realizar a busca de palavras para a pesquisa.", "Ok");
                    }
                }));

                thread.Start();
            }
            else
                ListaSugestoes_Pesquisa_Grid.IsVisible = false;
        }
        #endregion

        #region RECUPERA AS PALAVRAS MAIS PESQUISADAS

        /// <summary>
        /// Loads the most searched words for the current company. With no connection nothing
        /// happens and no message is shown. The progress dialog opened here is closed by the
        /// response handler on success, or by the catch when the request cannot start.
        /// </summary>
        private void RecuperarPalavrasMaisPesquisadas_Web() 
        {
            if (CrossConnectivity.Current.IsConnected) 
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() => 
                {
                    DialogProgress(true);
                    try
                    {
                        string url = http.GetUrl("Produtos.svc/getPalavrasMaisPesquisadas?codEmpresa=" + StorageEmpresa.IdEmpresa);

						http.CreateWebClientGET();


						http.proxy.DownloadStringAsync(new Uri(url));
						http.proxy.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RespostaWeb_RecuperarPalavrasMaisPesquisadas_Web);
					}
                    catch (Exception)
                    {
                        DialogProgress(false);
                    }
                }));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Caches the returned words in palavrasMaisPesquisadas, even when the list is empty, and
        /// shows them in the same list view used for live suggestions. Every error is swallowed,
        /// but the progress dialog is closed on every path because the close call sits outside the
        /// try.
        /// </summary>
        private void RespostaWeb_RecuperarPalavrasMaisPesquisadas_Web(object sender, DownloadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var result = JsonManager.DeserializeObject<List<EntidadePesquisa>>(e.Result, "result");

                    List<EntidadePesquisa> sugestoes = (List<EntidadePesquisa>)result;
                    if (sugestoes != null)
                    {
                        palavrasMaisPesquisadas = sugestoes;
                        if (sugestoes.Count > 0)
                        {
                            // Clearing the source before assigning the new list makes the list
                            // view rebuild its rows even when the same list object is assigned
                            // again.
                            Sugestao_PalavrasPesquisa_ListView.ItemsSource = null;

                            Sugestao_PalavrasPesquisa_ListView.ItemsSource = sugestoes;

                            ListaSugestoes_Pesquisa_Grid.IsVisible = true;
                        }
                    }
                }
                catch (Exception)
                {
                }

                DialogProgress(false);
            }));

            thread.IsBackground = true;
            thread.Start();
        }
        #endregion

        #region PARTICIPAR DO CLUBE

        /// <summary>
        /// Asks the server whether the company runs a discount club. No progress dialog is used, so
        /// this request can run silently. Unlike the search-word request, a missing connection is
        /// reported to the user.
        /// </summary>
        private void RecuperarInformacaoClube_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        string url = http.GetUrl("Empresa.svc/getClubeDesconto?codEmpresa=" + StorageEmpresa.IdEmpresa);

						http.CreateWebClientGET();


						http.proxy.DownloadStringAsync(new Uri(url));
						http.proxy.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RespostaWeb_RecuperarInformacaoClube);
					}
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar os dados do clube.", "Ok");
                    }
                }));

                thread.IsBackground = true;

                thread.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Club status is always copied into Storage when an object arrives. The name and
        /// promotional phrase are only overwritten while the club is active, so an inactive club
        /// keeps whatever text was stored before. The club image for the product dialog is loaded
        /// only in that active case. A null payload marks the club inactive. An exception leaves
        /// IsClubeDaEmpresaAtivo unchanged and shows an alert.
        /// </summary>
        private void RespostaWeb_RecuperarInformacaoClube(object sender, DownloadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var result = JsonManager.DeserializeObject<EntidadeClube>(e.Result, "result");

                    EntidadeClube clube = (EntidadeClube)result;
                    if (clube != null)
                    {
                        Storage.IsClubeDaEmpresaAtivo = clube.Status;
                        if (clube.Status)
                        {
                            Storage.NomeDoClubeDaEmpresa = clube.Nome;

                            Storage.FrasePromocionalClubeDaEmpresa = clube.FrasePromocional;

                            CarregarImageClubeParaDialogoProduto();
                        }
                    }
                    else
                    {
                        Storage.IsClubeDaEmpresaAtivo = false;
                    }
                }
                catch (Exception)
                {
                    DisplayAlert("Atenção", "Não foi possível recuperar os dados do clube.", "Ok");
                }
            }));
            thread.Start();
        }

        
        /// <summary>
        /// Fetches the club terms of use so they can be shown through MostrarMensagemTermosClube.
        /// When offline, IsMostrouMensagemParticipaClube is set back to false, so the club message
        /// counts as not shown.
        /// </summary>
        public void RecuperarMensagemTermosClube_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
                {
                    DialogProgress(true);
                    try
                    {
                        string url = http.GetUrl("Empresa.svc/getTermoDeUsoClubeDesconto?codEmpresa=" + StorageEmpresa.IdEmpresa);

						http.CreateWebClientGET();

						http.proxy.DownloadStringAsync(new Uri(url));
						http.proxy.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RespostaWeb_RecuperarMensagemTermosClube);
					}
                    catch (Exception)
                    {
                        DialogProgress(false);
                        DisplayAlert("Atenção", "Não foi possível recuperar os termos de uso do clube.", "Ok");
                    }
                }));

                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                Storage.IsMostrouMensagemParticipaClube = false;
            }
        }

        /// <summary>
        /// Only the TermosDeUso field of the returned club object is used. On a null object or any
        /// failure, the shown-message flag is cleared and the store name is used as the alert
        /// title. The progress dialog is closed after whichever branch ran.
        /// </summary>
        private void RespostaWeb_RecuperarMensagemTermosClube(object sender, DownloadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var result = JsonManager.DeserializeObject<EntidadeClube>(e.Result, "result");

                    EntidadeClube clube = (EntidadeClube)result;
                    if (clube != null)
                    {
                        MostrarMensagemTermosClube(clube.TermosDeUso);
                    }
                    else
                    {
                        Storage.IsMostrouMensagemParticipaClube = false;
                        DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar os termos de uso do clube.", "Ok");
                    }
                }
                catch (Exception)
                {
                    Storage.IsMostrouMensagemParticipaClube = false;
                    DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar os termos de uso do clube.", "Ok");
                }
                DialogProgress(false);
            }));
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion

        #region ATIVAR CLUBE NO USUÁRIO


        /// <summary>
        /// Registers the current customer in the club by POSTing the DCPessoa from GetCliente under
        /// the "dcPessoa" key. This runs directly on the calling thread, with no Thread wrapper.
        /// Assigning a new BaseServer to http replaces the shared instance, so later GET requests
        /// in this page use this new object too.
        /// </summary>
        private void AtivarClubeDoCliente_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    String url = http.GetUrl(Cliente.UrlClienteParticiparClube);


                    var json = JsonManager.PostSerialize("dcPessoa", GetCliente(), typeof(DCPessoa));

                    http = new BaseServer();
                    http.CreateWebClientPOST();


					http.proxy.UploadStringAsync(new Uri(url), "POST", json);
					http.proxy.UploadStringCompleted += new UploadStringCompletedEventHandler(RespostaWeb_AtivarClubeDoCliente);
				}
                catch (Exception)
                {
                    Storage.IsMostrouMensagemParticipaClube = false;
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível ativar o clube.\n\nTente novamente mais tarde.", "Ok");
                    MensagensSobreClubeDeVantagens();
                }
            }
            else
            {
                Storage.IsMostrouMensagemParticipaClube = false;

                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }    
        }

        /// <summary>
        /// Runs when the activation POST completes and does not post itself to the main thread.
        /// IsUsuarioParticipaClube is set to false first, so every failing path leaves the user
        /// marked as not participating. A positive integer result means success. Zero, a negative
        /// value or an exception all clear the shown-message flag, alert the user and offer the
        /// club messages again.
        /// </summary>
        private void RespostaWeb_AtivarClubeDoCliente(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                Storage.IsUsuarioParticipaClube = false;

                var result = JsonManager.DeserializeObject<int>(e.Result, "result");

                if ((int)result > 0)
                {
                    Storage.IsUsuarioParticipaClube = true;
                    DisplayAlert(StorageEmpresa.NomeLoja, "Ativação concluida.", "Ok");

                    // After a successful activation, the cart prices are recomputed on the server
                    // so club discounts apply to items already in the cart.
                    AtualizarPrecoProdutosCarrinho_Web();
                }
                else
                {
                    Storage.IsMostrouMensagemParticipaClube = false;

                    DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível ativar o clube.\n\nTente novamente mais tarde.", "Ok");
                    MensagensSobreClubeDeVantagens();
                }
            }
            catch (Exception)
            {
                Storage.IsMostrouMensagemParticipaClube = false;

                DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível ativação o clube.\n\nTente novamente mais tarde.", "Ok");
                MensagensSobreClubeDeVantagens();
            }
            // Closing the dialog here, after the try and catch, covers every path, including the
            // failure ones.
            DialogProgress(false);
        }
        #endregion

        #region OFERTAS

        /// <summary>
        /// Unlike the other starters, this one checks connectivity inside the posted block. pagina
        /// is incremented for each request made and isScrolled is reset before the call. The offer
        /// section id and the company id are both sent in the query string.
        /// </summary>
        public void RecuperarTodasOfertas_Web(int codigoOfertaSessao)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    isScrolled = false;
                    DialogProgress(true);
                    try
                    {
                        string url = http.GetUrl($"Produtos.svc/getTodosProdutosSecaoOfertas?codOferta={codigoOfertaSessao}&codEmpresa={StorageEmpresa.IdEmpresa}");

                        pagina++;

						http.CreateWebClientGET();

						http.proxy.DownloadStringAsync(new Uri(url));

						http.proxy.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RespostaWeb_RecuperarTodasOfertas_Web);
					}
                    catch (Exception)
                    {
                        DialogProgress(false);

                        DisplayAlert("Atenção", "Não foi possível recuperar os produtos em oferta.", "Ok");
                    }
                }
                else
                {
                    DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
                }
            }));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Two posts are nested here. The inner one runs as an async lambda so the alerts can be
        /// awaited, and the outer catch only sees failures to schedule that inner block.
        /// </summary>
        private void RespostaWeb_RecuperarTodasOfertas_Web(object sender, DownloadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var result = JsonManager.DeserializeObject<EntidadeSecaoProdutos>(e.Result, "result");

                            EntidadeSecaoProdutos secao = (EntidadeSecaoProdutos)result;

                            if (secao != null)
                            {
                                if (secao.Produtos != null)
                                {
                                    if (secao.Produtos.Count > 0)
                                    {
                                        // On a non-empty section, the page scrolls to the top
                                        // without awaiting, swaps the second layout for the third,
                                        // and rebuilds the third-level product grid from the cast
                                        // list. The title is then set to the section name and the
                                        // back-page data is refreshed before banner 2 is hidden.
                                        // StartTerceira runs before the load call, which then
                                        // fills AppData.lista_CategoriaGrid_Terceira for
                                        // LoadProdutos.
                                        paginacao_ScrollView.ScrollToAsync(0, 0, false);
                                        ObservableCollection<Produto> lista = AppData.Cast(secao.Produtos);

                                        StartVejaMais(AppData.produtoGridControl, true);
                                        SecondLayout.IsVisible = false;
                                        TerceiraLayout.IsVisible = true;
                                        AppData.StartTerceira();
                                        AppData.Load_CategoriaGridViewModels_Terceiro(lista);
                                        LoadProdutos(TerceiraLayout, AppData.lista_CategoriaGrid_Terceira, true);

                                        Title = secao.NomeSecao;
                                        UptadeDataOnBackPage();

                                        GerenciarVisibilidadeBanner2(false);
                                    }
                                    else
                                    {
                                        await DisplayAlert("Atenção", "Sem produtos para o grupo selecionado", "Ok");
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("Atenção", "Não foi possível carregar os produtos.", "Ok");
                                }
                            }
                            else
                            {
                                await DisplayAlert("Atenção", "Não foi possível carregar os produtos.", "Ok");
                            }
                        }
                        catch (Exception)
                        {
                            await DisplayAlert("Atenção", "Não foi possível carregar os produtos.", "Ok");
                        }

                        // These run on every path after the awaited alert is dismissed, so the
                        // progress dialog stays open until the user closes the message.
                        // IsPageOfertasToHome is set even when loading failed.
                        IsPageOfertasToHome = true;
                        DialogProgress(false);
                    });
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível carregar os produtos.", "Ok");
                }
            }));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Loads the offer products of one department within an offer section. The department id,
        /// the section id and the company id go in the query string. isScrolled is reset and the
        /// progress dialog opened before the request.
        /// </summary>
        private void RecuperarTodosProdutosOfertaDepartamento_Web(int idDepartamento, int codOfertaSecao)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
                {
                    isScrolled = false;
                    DialogProgress(true);
                    try
                    {
                        string url = http.GetUrl($"Produtos.svc/getSecaoOfertasDepartamento?codOfertaSecao={codOfertaSecao}&departamentoId={idDepartamento}&codEmpresa={StorageEmpresa.IdEmpresa}");

						http.CreateWebClientGET();

						http.proxy.DownloadStringAsync(new Uri(url));

						http.proxy.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RespostaWeb_RecuperarTodosProdutosOfertaDepartamento);
					}
                    catch (Exception)
                    {
                        DialogProgress(false);

                        DisplayAlert("Atenção", "Não foi possível carregar os produtos.", "Ok");
                    }
                }));
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Builds the same third-level layout as the all-offers handler, in the same order. Here
        /// the alerts are not awaited, so the progress dialog closes right away, and
        /// IsPageOfertasToHome is left untouched.
        /// </summary>
        private void RespostaWeb_RecuperarTodosProdutosOfertaDepartamento(object sender, DownloadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var result = JsonManager.DeserializeObject<EntidadeSecaoProdutos>(e.Result, "result");

                    // The as cast gives null on a payload of another type, which is then reported
                    // like a missing section.
                    EntidadeSecaoProdutos secao = result as EntidadeSecaoProdutos;

                    if (secao != null)
                    {
                        if (secao.Produtos != null)
                        {
                            if (secao.Produtos.Count > 0)
                            {
                                paginacao_ScrollView.ScrollToAsync(0, 0, false);

                                ObservableCollection<Produto> lista = AppData.Cast(secao.Produtos);

                                StartVejaMais(AppData.produtoGridControl, true);
                                SecondLayout.IsVisible = false;
                                TerceiraLayout.IsVisible = true;
                                AppData.StartTerceira();
                                AppData.Load_CategoriaGridViewModels_Terceiro(lista);
                                LoadProdutos(TerceiraLayout, AppData.lista_CategoriaGrid_Terceira, true);

                                Title = secao.NomeSecao;
                                UptadeDataOnBackPage();

                                GerenciarVisibilidadeBanner2(false);
                            }
                            else
                            {
                                DisplayAlert("Atenção", "Sem produtos para o grupo selecionado", "Ok");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível carregar os produtos.", "Ok");
                        }
                    }
                    else
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar os produtos.", "Ok");
                    }
                }
                catch (Exception)
                {
                    DisplayAlert("Atenção", "Não foi possível carregar os produtos.", "Ok");
                }

                DialogProgress(false);
            }));
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion

        #region RECUPERA UM PRODUTO

        /// <summary>
        /// Fetches a single product by its generic id and company product id. Its progress dialog
        /// is opened and closed through main, not through this instance.
        /// </summary>
        private void RecuperarUmProduto_Web(int codProdutoGenerico, long codProdutoEmpresa)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
                {
                    main.DialogProgress(true);
                    try
                    {
                        string url = http.GetUrl($"Produtos.svc/getProduto?codEmpresa={StorageEmpresa.IdEmpresa}&codProdEmpresa={codProdutoEmpresa}&codProdGenerico={codProdutoGenerico}");

						http.CreateWebClientGET();

						http.proxy.DownloadStringAsync(new Uri(url));
						http.proxy.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RespostaWeb_RecuperarUmProduto);
					}
                    catch (Exception)
                    {
                        main.DialogProgress(false);

                        DisplayAlert("Atenção", "Não foi possível recuperar o produto.", "Ok");
                    }
                }));
                thread.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Adds the returned product to AppData's list view model and then looks it up again by its
        /// generic id, so produto refers to the view-model entry rather than the raw entity.
        /// </summary>
        private void RespostaWeb_RecuperarUmProduto(object sender, DownloadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var result = JsonManager.DeserializeObject<EntidadeProduto>(e.Result, "result");

                    EntidadeProduto p = result as EntidadeProduto;
                    if (p != null)
                    {
                        AppData.AddprodutoToListViewModel(AppData.GetProduto(p));

                        produto = null;
                        produto = produtoViewModel.GetProduto(p.IdProdutoGenerico);

                        // The dialog works on this product's latest card, or on one built for it
                        // alone when it has none, never on the last card built for another product.
                        if (produto != null)
                            ItemContainer = ManagerControlsCarrinho.ItemGridContainers.FindLast(c => c.id == produto.Id) ?? new ItemGridContainer(ItemGrid(), CreateAndSetProdutoInControl(produto));

                        // GetProduto is called even when the lookup gave null, in which case
                        // ItemContainer keeps its previous value.
                        GetProduto();

                    }
                    else
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar o produto.", "Ok");
                    }
                }
                catch (Exception)
                {
                    DisplayAlert("Atenção", "Não foi possível recuperar o produto.", "Ok");
                }

                main.DialogProgress(false);
            }));
            thread.Start();
        }
        #endregion

        #region RECUPERAR INFORMAÇÕES DE UM PRODUTO RESUMIDO

        /// <summary>
        /// Fetches the short form of a product to complete the product dialog. The response handler
        /// writes into the produto field, so that field has to be set before this is called.
        /// Offline, nothing happens.
        /// </summary>
        public void RecuperarProdutoResumido_Web(long idProdutoGenerico)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
                {
                    DialogProgress(true);
                    try
                    {
                        string url = http.GetUrl($"Produtos.svc/getProdutoResumido?codProdGenerico={idProdutoGenerico}&codEmpresa={StorageEmpresa.IdEmpresa}");


						http.CreateWebClientGET();


						http.proxy.DownloadStringAsync(new Uri(url));

						http.proxy.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RespostaWeb_RecuperarProdutoResumido);
					}
                    catch (Exception)
                    {
                        DialogProgress(false);
                    }
                }));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// Copies the company product id onto produto. The extra description label is shown only
        /// when the server description differs after trimming and uppercasing. For example, "Leite
        /// Integral " and "LEITE INTEGRAL" compare equal and the label is hidden. A null produto or
        /// description throws, which is swallowed silently, and the dialog still closes.
        /// </summary>
        private void RespostaWeb_RecuperarProdutoResumido(object sender, DownloadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var result = JsonManager.DeserializeObject<EntidadeProdutoResumido>(e.Result, "result");

                    EntidadeProdutoResumido produtoResumido = (EntidadeProdutoResumido)result;

                    if (produtoResumido != null)
                    {
                        produto.IdProdEmpresa = produtoResumido.IdProdutoEmpresa;

                        if (produto.NomeProduto.ToUpper().Trim() != produtoResumido.DescricaoProduto.ToUpper().Trim())
                        {
                            Descricao_Dialog_Label.IsVisible = true;
                            Descricao_Dialog_Label.Text = produtoResumido.DescricaoProduto;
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
                DialogProgress(false);
            }));
            thread.IsBackground = true;
            thread.Start();
        }


        #endregion

        #region RECUPERAR PRODUTOS DO CARRINHO

        /// <summary>
        /// Reads the items of the cart whose id is in StoragePedido.IdCarrinho, together with the
        /// Difuso value. Failures to start are ignored and there is no progress dialog.
        /// </summary>
        private void RecuperarProdutosCarrinho_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        string url = http.GetUrl($"Carrinho.svc/getProdutosCarrinhoDisufo?codPedido={StoragePedido.IdCarrinho}&Difuso={Storage.Difuso}");

						http.CreateWebClientGET();


						http.proxy.DownloadStringAsync(new Uri(url));

						http.proxy.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RespostaWeb_RecuperarProdutosCarrinho);
					}
                    catch (Exception)
                    {
                    }
                }));

                thread.IsBackground = true;

                thread.Start();
            }
        }

        /// <summary>
        /// Adds the returned items to the cart through AppData.CastEndAddCarrinho. When this load
        /// follows an abandoned-cart recovery, the user is asked whether to open the cart.
        /// </summary>
        private void RespostaWeb_RecuperarProdutosCarrinho(object sender, DownloadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var result = JsonManager.DeserializeObject<ObservableCollection<EntidadeProdutoCarrinho>>(e.Result, "result");

                    ObservableCollection<EntidadeProdutoCarrinho> ListaProdutos = (ObservableCollection<EntidadeProdutoCarrinho>)result;
                    if (ListaProdutos != null)
                    {
                        AppData.CastEndAddCarrinho(ListaProdutos);

                        if (IsRecuperCarrinhoAtivado)
                        {
                            // The one-shot flag is cleared before awaiting the prompt, so a later
                            // cart load does not ask again. Answering "Visualizar carrinho" opens
                            // the cart through the toolbar handler with null arguments.
                            IsRecuperCarrinhoAtivado = false;

                            bool res = await DisplayAlert("Carrinho recuperado com sucesso :)", "O que deseja fazer?", "Visualizar carrinho", "Continuar comprando");
                            if (res)
                            {
                                CarrinhoButton_ToolbarItem_Clicked(null, null);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion

        #region RECUPERAR CARRINHO ABANDONADO

        /// <summary>
        /// Asks the server whether this company, branch and Difuso value have an abandoned cart. It
        /// POSTs a DCRecuperaCarrinho under the "dados" key on a fresh BaseServer that replaces the
        /// shared http object.
        /// </summary>
        private void RecuperarCarrinhoAbandonado_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        string url = http.GetUrl("Carrinho.svc/recuperarCarrinhoAbandonado");


                        var json = JsonManager.PostSerialize("dados", new DCRecuperaCarrinho { IdEmpresa = StorageEmpresa.IdEmpresa, IdFilial = StorageEmpresa.IdFilial, Difuso = Storage.Difuso }, typeof(DCRecuperaCarrinho));

                        http = new BaseServer();
                        http.CreateWebClientPOST();


						http.proxy.UploadStringAsync(new Uri(url), "POST", json);

						http.proxy.UploadStringCompleted += new UploadStringCompletedEventHandler(RespostaWeb_RecuperarCarrinhoAbandonado);
					}
                    catch (Exception)
                    {
                    }
                }));

                thread.IsBackground = true;

                thread.Start();
            }
        }

        /// <summary>
        /// A positive integer is taken as the abandoned cart's id. Zero or less, or any failure,
        /// ends the flow without telling the user. Only a "Sim" answer goes on to mark the cart as
        /// recovered.
        /// </summary>
        private void RespostaWeb_RecuperarCarrinhoAbandonado(object sender, UploadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var result = JsonManager.DeserializeObject<int>(e.Result, "result");

                    int idCarrinho = (int)result;


                    if (idCarrinho > 0)
                    {
                        bool resposta = await DisplayAlert("Recuperação de carrinho", "Deseja recuperar seu carrinho de compras agora?", "Sim", "Não");
                        if (resposta)
                        {
                            DefinirCarrinhoAbandonadoComoRecuperado_Web(idCarrinho);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The id is parked in IdCarrinhoTemporario before the request, because the response
        /// handler only receives a bool and needs the id to commit it. The POST body carries the
        /// same company fields plus IdPedido.
        /// </summary>
        private void DefinirCarrinhoAbandonadoComoRecuperado_Web(int idPedido)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        IdCarrinhoTemporario = idPedido;

                        string url = http.GetUrl("Carrinho.svc/setCarrinhoAbandonadoRecuperado");

                        var json = JsonManager.PostSerialize("dados", new DCRecuperaCarrinho { IdEmpresa = StorageEmpresa.IdEmpresa, IdFilial = StorageEmpresa.IdFilial, Difuso = Storage.Difuso, IdPedido = idPedido }, typeof(DCRecuperaCarrinho));

                        http = new BaseServer();
                        http.CreateWebClientPOST();


						http.proxy.UploadStringAsync(new Uri(url), "POST", json);

						http.proxy.UploadStringCompleted += new UploadStringCompletedEventHandler(RespostaWeb_DefinirCarrinhoAbandonadoComoRecuperado);
					}
                    catch (Exception)
                    {
                    }
                }));

                thread.IsBackground = true;

                thread.Start();
            }
        }

        /// <summary>
        /// On a true result, the recovery steps must run in this order. The flag is set so the next
        /// cart load shows the recovery prompt. IdCarrinho is committed before
        /// RecuperarProdutosCarrinho_Web, whose URL reads it. The temporary id is zeroed once
        /// committed. A false result or a failure leaves the current cart id unchanged.
        /// </summary>
        private void RespostaWeb_DefinirCarrinhoAbandonadoComoRecuperado(object sender, UploadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var result = JsonManager.DeserializeObject<bool>(e.Result, "result");

                    if ((bool)result)
                    {
                        IsRecuperCarrinhoAtivado = true;

                        StoragePedido.IdCarrinho = IdCarrinhoTemporario;
                        IdCarrinhoTemporario = 0;

                        RecuperarProdutosCarrinho_Web();
                    }
                }
                catch (Exception)
                {
                }
            }));
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion

        #region ATUALIZAR PREÇO DOS PRODUTOS DO CARRINHO DE COMPRAS COM DESCONTO DO CLUBE

        /// <summary>
        /// Asks the server to reprice the cart with or without the club discount. It does so only
        /// when the club is active, the cart view model holds at least one product and a connection
        /// exists. For example, cart 57, branch 3 and a participating user give
        /// "...codPedidoCarrinho=57&amp;codFilial=3&amp;isClienteParticipaClube=True", since bool
        /// formats as True or False.
        /// </summary>
        private async void AtualizarPrecoProdutosCarrinho_Web()
        {
            if (Storage.IsClubeDaEmpresaAtivo
                && ManagerCarrinho.produtoViewModel_Carrinho != null
                && ManagerCarrinho.produtoViewModel_Carrinho.Produtos != null
                && ManagerCarrinho.produtoViewModel_Carrinho.Produtos.Count > 0
                && CrossConnectivity.Current.IsConnected)
            {
                await http.GetBoolHttpAsync(string.Format("Carrinho.svc/ajustaPrecoDeCompra?codPedidoCarrinho={0}&codFilial={1}&isClienteParticipaClube={2}", StoragePedido.IdCarrinho, StorageEmpresa.IdFilial, Storage.IsUsuarioParticipaClube));

                // The bool returned by the call is discarded, and the customer page is flagged as
                // updated once the awaited call returns.
                CadastroCliente_Page.IsUsuarioAtualizado = true;
            }
        }
        #endregion

        #region RECUPERAR CIDADES QUE FAZEM ENTREGA

        /// <summary>
        /// The acceptance flag is raised before the connectivity check, so when offline it stays
        /// true and nothing else happens. When online, the flyout is hidden with IsPresented false
        /// before main's progress dialog opens and the delivery cities are requested.
        /// </summary>
        public void RecuperarCidadesDisponibilizaEntrega_Web()
        {
            StorageUsuario.AceiteCidadesEntregaOuRetiradaEmLoja = true;

            if (CrossConnectivity.Current.IsConnected)
            {
                var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
                {
                    App.paginaPrincipal.IsPresented = false;

                    main.DialogProgress(true);
                    try
                    {
                        string url = http.GetUrl("Empresa.svc/getCidadesEntrega?codEmpresa=" + StorageEmpresa.IdEmpresa);

						http.CreateWebClientGET();


						http.proxy.DownloadStringAsync(new Uri(url));
						http.proxy.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RespostaWeb_RecuperarCidadesDisponibilizaEntrega);
					}
                    catch (Exception)
                    {
                        main.DialogProgress(false);

                        DisplayAlert("Atenção", "Não foi possível recuperar as cidades que fazem entrega.", "Ok");
                    }
                }));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// The acceptance flag is lowered first, so it ends false on every path that reaches this
        /// point. A non-empty list is turned into one message. For example, ["Curitiba", "Colombo"]
        /// becomes the header followed by "- Curitiba\n- Colombo\n", which is handed to
        /// AceiteCidadeEntregaManagerStorage. An empty list shows nothing and raises no alert.
        /// </summary>
        private void RespostaWeb_RecuperarCidadesDisponibilizaEntrega(object sender, DownloadStringCompletedEventArgs e)
        {
            var thread = new Thread(() => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    StorageUsuario.AceiteCidadesEntregaOuRetiradaEmLoja = false;

                    var result = JsonManager.DeserializeObject<List<string>>(e.Result, "result");

                    List<string> listaCidades = result as List<string>;

                    if (listaCidades != null)
                    {
                        if (listaCidades.Count > 0)
                        {
                            string descricao = "Disponibilizamos entrega em domícilio na(s) seguinte(s) cidade(s):\n\n";

                            foreach (string sigla in listaCidades)
                            {
                                descricao += "- " + sigla + "\n";
                            }

                            AceiteCidadeEntregaManagerStorage(descricao);
                        }
                    }
                    else
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar as cidades que fazem entrega.", "Ok");
                    }
                }
                catch (Exception)
                {
                    DisplayAlert("Atenção", "Não foi possível recuperar as cidades que fazem entrega.", "Ok");
                }

                // main is checked for null before closing the dialog it opened, so the handler
                // does not throw when that reference is gone.
                if (main != null)
                {
                    main.DialogProgress(false);
                }
            }));
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion
    }
}
