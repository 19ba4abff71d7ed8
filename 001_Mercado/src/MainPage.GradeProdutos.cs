/*
 * Builds and fills the product card grids on the page's three layouts (home, two-column and list)
 * and manages favorites and back-button navigation. LoadProdutos picks a layout by visibility and
 * either builds every card at once or lays out empty cells that the batch loaders fill in later.
 * The batch loaders run on background threads and post each card to the main thread, pacing them
 * with short sleeps. They share the page's counters, quantidadeInicial, quantidadeFinal and
 * quantidadeExecutada, which mark the current window. Favorites are fetched, added and removed
 * through web requests whose completion handlers update the screen and close the progress dialog.
 */
using Mercado.Models;
using Mercado.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OneSignalSDK.Xamarin;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace Mercado
{
    public partial class MainPage : ContentPage
    {
        #region

        /// <summary>
        /// Holds the most recently created ItemGridContainer. Every card build and every tap
        /// replaces it, and GetProduto works on the one set by the last tap.
        /// </summary>
        private ItemGridContainer ItemContainer { get; set; }

        #endregion

        #region

        /// <summary>
        /// Returns at once once the user has accepted. ControlaEntregaRetirada values 0 and 1 both
        /// lead to the delivery-city lookup, 2 leads to the in-store pickup notice, and any other
        /// value does nothing.
        /// </summary>
        private void ManagerEntregaRetiradaEmLoja()
        {
            if (StorageUsuario.AceiteCidadesEntregaOuRetiradaEmLoja)
                return;

            switch (Storage.ControlaEntregaRetirada)
            {
                case 0:
                    ManagerCidadesEntrega();
                    break;
                case 1:
                    ManagerCidadesEntrega();
                    break;
                case 2:
                    ManagerRetiradaEmLoja();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Controla o aceite de retirada na loja, usado somente na PRIMEIRA vez que o usuario esta usando o APP. 
        /// </summary>
        private async void ManagerRetiradaEmLoja()
        {
            // DisplayAlert returns true for "Aceito" and false for "Sair". Only acceptance is
            // stored, so after "Sair" the flag stays false and the notice is shown again on the
            // next call to ManagerEntregaRetiradaEmLoja.
            bool Aceitou = await DisplayAlert(
               "Caro cliente",
               "NOSSOS PEDIDOS SÃO SOMENTE PARA RETIRADA EM LOJA.\nNão realizamos entregas a domícilio.",
               "Aceito",
               "Sair");

            if (Aceitou)
            {
                StorageUsuario.AceiteCidadesEntregaOuRetiradaEmLoja = true;
            }
        }

        /// <summary>
        /// Recupera as cidades que possui entregas disponibilizadas pelo servidor web. 
        /// </summary>
        private void ManagerCidadesEntrega()
        {
            // Only forwards to the web request; unlike the pickup branch, no acceptance flag is
            // set here.
            RecuperarCidadesDisponibilizaEntrega_Web();
        }
        #endregion

        #region

        private void ManagerPrimeiraEntrar()
        {
            // Acts only when UserID equals the empty string; any other value, including null,
            // skips the first-entry handling.
            if (StorageUsuario.UserID == "")
            {
                if (CategoriasMasterDetailPageMaster.menuLateral != null)
                {
                    // Gerencir ao iniciar o app a primeira vez
                    CategoriasMasterDetailPageMaster.menuLateral.GerenciaUsuarioToSendPage();
                    MensagemMenuLateral();
                }
                else
                {
                    DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar o recurso solicitado.", "ok");
                }
            }
        }

        /// <summary>
        /// Opens the side menu by presenting the master-detail page, and does nothing while the
        /// static page reference is null.
        /// </summary>
        private void MensagemAcessoMenuLateralApresentacao()
        {
            if (CategoriasMasterDetailPage.pagina != null)
            {
                CategoriasMasterDetailPage.pagina.IsPresented = true;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: open dialog, department list, list layout, two-column
        /// layout, then exit. Returning true consumes the press. The final return is false only
        /// when sair has reached 2, which lets the platform close the page. Trace from the home
        /// layout: the first press moves sair from 0 to 1 and returns true; a second press within 4
        /// seconds moves it to 2 and returns false.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Runs on every back press, before any branch decides what to close.
            UptadeDataOnBackPage();

            if (IsDialogVisible())
            {
                EscondeDialog_OnImageClicked();
                return true;
            }

            if (Lista_Departamentos_View.IsVisible)
            {
                Lista_Departamentos_View.IsVisible = false;
                return true;
            }

            if (TerceiraLayout.IsVisible)
            {
                isScrolledParcial2 = false;

                // Goes home when the list was opened from offers, when SecondLayout has no
                // children to go back to, or when a department is selected. Otherwise it steps
                // back to the two-column layout and restores the title from the group name, or
                // "Produtos" when that is null.
                if (IsPageOfertasToHome || SecondLayout.Children.Count == 0 || Storage.CodigoDepartamento > 0)
                {
                    IsPageOfertasToHome = false;
                    Home_ToolbarItem_Clicked(null, null);
                }
                else
                {
                    this.Title = AppData.produtoGridControl.Nomegrupo == null ? "Produtos" : AppData.produtoGridControl.Nomegrupo;
                    TerceiraLayout.IsVisible = false;
                    SecondLayout.IsVisible = true;
                }

                return true;
            }

            if (LayoutView_Second.IsVisible)
            {
                if (Pesquisa_Grid.IsVisible)
                {
                    HideSearchControl();
                    return true;
                }

                // With no department selected, the search back handler takes over and the press is
                // consumed.
                if (Storage.CodigoDepartamento == 0)
                {
                    BackButton_Pesquisa_OnClicked();
                    return true;
                }

                // On the favorites screen the press leaves favorites; on any other title it counts
                // toward the double-press exit.
                if (this.Title == "Favoritos") HideSearchControl();
                else ManagerExitApp();
                GerenciarVisibilidadeBanner2(true);
            }
            else
            {
                ManagerExitApp();
            }

            ListaSugestoes_Pesquisa_Grid.IsVisible = false;
            base.OnBackButtonPressed();

            // sair is 2 only after two presses within the timer window, so only then does the
            // press pass through to the system.
            return sair == 2 ? false : true;
        }

        /// <summary>
        /// Counts consecutive back presses. On the first press (sair 0) Android shows a toast and
        /// scrolls to the top, and a one-shot 4-second timer is started that resets sair to 0. The
        /// timer fires once because the callback returns false. A second press before it fires
        /// brings sair to 2.
        /// </summary>
        private void ManagerExitApp()
        {

            if (sair == 0)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    DependencyService.Get<IManagerToast>().MessageToastShow("Pressione novamente para SAIR", true);
                    mainScroll.ScrollToAsync(0, 0, true);
                }

                Device.StartTimer(TimeSpan.FromSeconds(4), () => //Tempo de espera pelo próximo clique
                {
                    sair = 0;
                    return false;
                });
            }

            sair++;
        }

        /// <summary>
        /// Restores the navigation bar and hides the search grid. With department 0 it goes home;
        /// otherwise it reloads the department products and shows the banner again.
        /// </summary>
        public void HideSearchControl()
        {
            NavigationPage.SetHasNavigationBar(this, true);
            Pesquisa_Grid.IsVisible = false;

            if (Storage.CodigoDepartamento == 0)
            {
                Home_ToolbarItem_Clicked(null, null);
            }
            else
            {
                GerenciarVisibilidadeBanner2(true);
                Load();
            }
        }

        /// <summary>
        /// Fetches the favorites of the current user for the current branch. The progress dialog
        /// opened here is closed by the completion handler, or by the catch when the request cannot
        /// be started.
        /// </summary>
        private void RecuperaFavoritos_Server()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    string url = http.GetUrl($"Favoritos.svc/getFavoritosDifuso?codUsuario={StorageUsuario.UserID}&codFilial={StorageEmpresa.IdFilial}");

                    http.CreateWebClientGET();
                    http.proxy.DownloadStringAsync(new Uri(url));
                    // The completion handler is attached to the proxy each time this method runs.
                    http.proxy.DownloadStringCompleted += RecuperaFavoritos_DownloadStringCompleted;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível carregar seus FAVORITOS.", "Ok");
                }
            }
            else
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        private void RecuperaFavoritos_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The new thread only posts the work to the main thread, so parsing and every UI
            // change below run on the main thread.
            new Thread(new ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Reads the list under the "result" member. A null list shows the error
                        // alert. An empty list falls back to the home offers (department 0) or to
                        // the current department, and then tells the user there are no favorites.
                        List<EntidadeProduto> favoritos = JsonManager.DeserializeObject<List<EntidadeProduto>>(e.Result, "result") as List<EntidadeProduto>;

                        if (favoritos != null)
                        {
                            if (favoritos.Count > 0)
                            {
                                paginacao_ScrollView.ScrollToAsync(0, 0, false);
                                ObservableCollection<Produto> listProduto = Cast(favoritos);

                                // Sets up the two-column screen with a "Favoritos" header, then
                                // the second-page models are reset and refilled before
                                // LoadProdutos builds the cards while SecondLayout is visible.
                                StartVejaMais(new ProdutoGridControl("Favoritos", Color.Purple, false), true);
                                SecondLayout.IsVisible = true;
                                TerceiraLayout.IsVisible = false;
                                MaisCategorias_LayoutViewSecond_Grid.IsVisible = false;

                                ProdutoGridControlModelView.StarSecond();
                                AppData.StartSecond();
                                AppData.LoadFavoritos_CategoriaGridViewModels_Second(listProduto);
                                LoadProdutos(SecondLayout, AppData.lista_CategoriaGrid_Second);
                                this.Title = "Favoritos";
                                UptadeDataOnBackPage();
                                GerenciarVisibilidadeBanner2(false);
                            }
                            else
                            {
                                if (Storage.CodigoDepartamento == 0) // Repassa para a tela de produtos em oferta(home)
                                {
                                    Home_ToolbarItem_Clicked(null, null);
                                }
                                else
                                {
                                    Load();
                                    GerenciarVisibilidadeBanner2(true);
                                }

                                DisplayAlert(StorageEmpresa.NomeLoja, "Sem produtos favoritos...", "Ok");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível carregar seus FAVORITOS.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar seus FAVORITOS.", "Ok");
                    }

                    // Runs after every outcome, including the catch, so the dialog opened by
                    // RecuperaFavoritos_Server is always closed here.
                    DialogProgress(false);

                }
                );
            })).Start();
        }

        /// <summary>
        /// Converts service entities into Produto items. TipoUnidade 1 is sold by unit with step 1.
        /// TipoUnidade 2 is sold by weight, and the server values are multiplied by 1000 into
        /// grams: GramagemPadrao 0.5 becomes 500 and QuantPorCliente 2.5 becomes 2500. The int
        /// casts truncate, so 0.2505 becomes 250.
        /// </summary>
        private ObservableCollection<Produto> Cast(List<EntidadeProduto> entidadeProdutos)
        {
            var lista = new ObservableCollection<Produto>();
            foreach (var item in entidadeProdutos)
            {
                Produto produto = null;
                if (item.TipoUnidade == 1)
                    produto = new Produto("Un", 0, 1, false) { GramagemPadrao = (int)item.GramagemPadrao, QuantPorCliente = (int)item.QuantPorCliente };
                else if (item.TipoUnidade == 2)
                    produto = new Produto("g", 0, (int)(item.GramagemPadrao * 1000), true) { GramagemPadrao = (int)(item.GramagemPadrao * 1000), QuantPorCliente = (int)(item.QuantPorCliente * 1000) };

                produto.Id = item.IdProdutoGenerico;
                produto.IdProdutoGenerico = item.IdProdutoGenerico;
                produto.UrlFoto = item.UrlImagem;
                produto.NomeProduto = item.NomeProduto;
                produto.Preco = item.PrecoExibidoDecimal;
                produto.PrecoAntigo = item.PrecoRiscado;
                produto.PrecoClube = item.PrecoClube;
                produto.PrecoAtacado = item.PrecoAtacado;
                produto.Estoque = item.Estoque;
                produto.QuantidadeAtacado = item.QuantidadeAtacado;
                produto.IsOferta = item.IsOferta;
                produto.IsExclusivo = item.IsExclusivo;
                produto.IsClube = item.IsClube;
                produto.IsAtacado = item.IsAtacado;
                // Every product returned by the favorites service is marked as a favorite.
                produto.IsFavorito = true;
                // A card tap finds the product by id, so one already listed elsewhere is marked too.
                var listado = produtoViewModel.GetProduto(produto.Id);
                if (listado != null) listado.IsFavorito = true;

                lista.Add(produto);

            }

            return lista;
        }

        /// <summary>
        /// Serializes the favorite under the "dcProdutoFavorito" key and POSTs it to
        /// Favoritos.svc/adicionar. The URL is built with the current http object, which is then
        /// replaced by a new BaseServer that sends the request.
        /// </summary>
        private void AdicionarFavoritos_Server(DCProdutoFavorito produtoFavorito)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    string url = http.GetUrl("Favoritos.svc/adicionar");
                    string body = JsonManager.PostSerialize("dcProdutoFavorito", produtoFavorito, typeof(DCProdutoFavorito));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(url), "POST", body);
                    http.proxy.UploadStringCompleted += AdicionarFavoritos_UploadStringCompleted;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível adicionar o produto aos FAVORITOS.", "Ok");
                }
            }
            else
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        private void AdicionarFavoritos_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The server answers with a boolean under "result". Both false and a parse
                        // failure show the same alert, and no local product state is changed here.
                        bool adicionado = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
                        if (!adicionado)
                        {
                            DisplayAlert("Atenção", "Não foi possível adicionar o produto aos FAVORITOS.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível adicionar o produto aos FAVORITOS.", "Ok");
                    }

                    // Closes the dialog opened by AdicionarFavoritos_Server, whatever the outcome.
                    DialogProgress(false);

                }
                );
            })).Start();
        }

        /// <summary>
        /// Same flow as AdicionarFavoritos_Server, but posts to the Favoritos.svc/remover endpoint
        /// and uses its own completion handler.
        /// </summary>
        private void RemoverFavoritos_Server(DCProdutoFavorito produtoFavorito)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    string url = http.GetUrl("Favoritos.svc/remover");
                    string body = JsonManager.PostSerialize("dcProdutoFavorito", produtoFavorito, typeof(DCProdutoFavorito));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(url), "POST", body);
                    http.proxy.UploadStringCompleted += RemoverFavoritos_UploadStringCompleted;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível adicionar seus FAVORITOS.", "Ok");
                }
            }
            else
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        /// <summary>
        /// After a successful removal on the visible favorites screen, the list is fetched again so
        /// the removed item disappears. The progress dialog stays open in that case, because
        /// RecuperaFavoritos_Server opens it again and its completion closes it. On other screens,
        /// and on any failure, the dialog is closed here.
        /// </summary>
        private void RemoverFavoritos_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                bool removido = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
                if (removido)
                {
                    if (this.Title == "Favoritos" && LayoutView_Second.IsVisible)
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                RecuperaFavoritos_Server();
                            });
                        }))
                        { IsBackground = true }.Start();
                    }
                    else
                    {
                        DialogProgress(false);
                    }
                }
                else
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível adicionar o FAVORITO.", "Ok");
                }
            }
            catch (Exception)
            {
                DialogProgress(false);
                DisplayAlert("Atenção", "Não foi possível adicionar o FAVORITO.", "Ok");
            }
        }
        #endregion

        #region

        /// <summary>
        /// Resets the scroll flags, clears the layout unless told not to, then adds a title and a
        /// grid for each category. The first visible layout in the order main, second, third
        /// decides how cells are built. The main layout, the second layout outside search and
        /// favorites, and the list layout on iOS build every card at once (Completo). Search or
        /// favorites on the second layout, and the list layout on other platforms, build empty
        /// cells (Parcial) and fill them in batches.
        /// </summary>
        private void LoadProdutos(StackLayout layout, List<CategoriaGridViewModels> lista, bool isClearLayout = true)
        {
            isScrolled = false;
            isScrolledParcial = false;
            isScrolledParcial2 = false;

            if (isClearLayout)
                layout.Children.Clear();

            if (LayoutView_main.IsVisible) //Browse_View para PRIMEIRA PAGINA
            {
                for (int i = 0; i < lista.Count; ++i)
                {
                    layout.Children.Add(lista[i].ProdutoGrid.CointanerTitulo);

                    // Rows are rounded up: 5 products in 2 columns give 3 rows.
                    int RowCount = GetLengthRowOfList(lista[i].Produtos.Count, ColumnCount);

                    Create_DefinitionGridViewList(lista[i].ProdutoGrid.ContainerGrid, RowCount, ColumnCount); //Browse_View
                    Create_LayoutGridViewListCompleto(lista[i].ProdutoGrid.ContainerGrid, lista[i].Produtos, RowCount, ColumnCount); //Browse_View

                    layout.Children.Add(lista[i].ProdutoGrid.ContainerGrid);
                }
            }
            else if (SecondLayout.IsVisible)  //TELA DE 2 COLUNAS
            {
                if (Pesquisa_Grid.IsVisible || isPaginaFavorito)
                {
                    for (int i = 0; i < lista.Count; ++i)
                    {
                        layout.Children.Add(lista[i].ProdutoGrid.CointanerTitulo);

                        int RowCount = GetLengthRowOfList(lista[i].Produtos.Count, ColumnCount);

                        Create_DefinitionGridViewList(lista[i].ProdutoGrid.ContainerGrid, RowCount, ColumnCount); //Browse_View
                        Create_LayoutGridViewListParcial(lista[i].ProdutoGrid.ContainerGrid, lista[i].Produtos, RowCount, ColumnCount); //Browse_View

                        layout.Children.Add(lista[i].ProdutoGrid.ContainerGrid);
                    }

                    // Starts batch filling for the empty cells just laid out across all
                    // categories.
                    PrimeiraCarga_SegundaPagina(lista);
                }
                else
                {
                    for (int i = 0; i < lista.Count; ++i)
                    {
                        layout.Children.Add(lista[i].ProdutoGrid.CointanerTitulo);

                        int RowCount = GetLengthRowOfList(lista[i].Produtos.Count, ColumnCount);

                        Create_DefinitionGridViewList(lista[i].ProdutoGrid.ContainerGrid, RowCount, ColumnCount); //Browse_View
                        Create_LayoutGridViewListCompleto(lista[i].ProdutoGrid.ContainerGrid, lista[i].Produtos, RowCount, ColumnCount); //Browse_View

                        layout.Children.Add(lista[i].ProdutoGrid.ContainerGrid);
                    }
                }
            }
            else if (TerceiraLayout.IsVisible) //TELA DE LISTA DOS PRODUTOS
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    for (int i = 0; i < lista.Count; ++i)
                    {
                        layout.Children.Add(lista[i].ProdutoGrid.CointanerTitulo);

                        int RowCount = GetLengthRowOfList(lista[i].Produtos.Count, ColumnCount);

                        Create_DefinitionGridViewList(lista[i].ProdutoGrid.ContainerGrid, RowCount, ColumnCount); //Browse_View
                        Create_LayoutGridViewListCompleto(lista[i].ProdutoGrid.ContainerGrid, lista[i].Produtos, RowCount, ColumnCount); //Browse_View

                        layout.Children.Add(lista[i].ProdutoGrid.ContainerGrid);
                    }
                }
                else
                {
                    for (int i = 0; i < lista.Count; ++i)
                    {
                        layout.Children.Add(lista[i].ProdutoGrid.CointanerTitulo);

                        int RowCount = GetLengthRowOfList(lista[i].Produtos.Count, ColumnCount);

                        Create_DefinitionGridViewList(lista[i].ProdutoGrid.ContainerGrid, RowCount, ColumnCount); //Browse_View
                        Create_LayoutGridViewListParcial(lista[i].ProdutoGrid.ContainerGrid, lista[i].Produtos, RowCount, ColumnCount); //Browse_View

                        layout.Children.Add(lista[i].ProdutoGrid.ContainerGrid);
                    }

                    // Starts batch filling for the list layout, which covers only the first
                    // category.
                    PrimeiraCarga_TerceiraPagina(lista);
                }
            }

            // Clears isPaginaFavorito after every load, so the flag affects a single load.
            ResetarSinalizadoresPagina();
        }

        private void ResetarSinalizadoresPagina()
        {
            isPaginaFavorito = false;
        }
        #endregion

        #region Carregar itens TERCEIRA PAGINA
        /// <summary>
        /// Fills only the first category, starting with one batch. quantidadeFinal is the smaller
        /// of the batch size and the number of cells. With a batch of 10 and 4 cells,
        /// isScrolledParcial is false and quantidadeFinal is 4. With a batch of 10 and 2 columns,
        /// alturaParcial covers 5 card rows for the first run.
        /// </summary>
        private void PrimeiraCarga_TerceiraPagina(List<CategoriaGridViewModels> lista)
        {
            quantidadeExecutada = 1;

            quantidadeInicial = 0;
            quantidadeFinal = 0;

            // Cell indices match lista[0].Produtos indices, because the Parcial builder adds one
            // cell per product in list order.
            ProdutosView = lista[0].ProdutoGrid.ContainerGrid.Children;
            ListaProdutos = lista;
            alturaParcial = (AlturaCardProduto + AlturaMargemCard) * (quantidadeProdutosParaCarregar / ColumnCount) * quantidadeExecutada;
            quantidadeProdutosParaCarregarParcial = quantidadeProdutosParaCarregar;
            isScrolledParcial = ProdutosView.Count >= quantidadeProdutosParaCarregarParcial ? true : false;

            quantidadeFinal = isScrolledParcial ? quantidadeProdutosParaCarregarParcial : ProdutosView.Count;
            CarregarProximosProdutos_TerceiraPagina();
        }

        /// <summary>
        /// A background thread walks the window [quantidadeInicial, quantidadeFinal). Each card is
        /// posted to the main thread, and the 35 ms sleeps space the posts out. The progress dialog
        /// is closed 200 ms after the last post.
        /// </summary>
        private void CarregarProximosProdutos_TerceiraPagina()
        {
            new Thread(new ThreadStart(() =>
            {
                for (int i = quantidadeInicial; i < quantidadeFinal; ++i)
                {
                    var item = ProdutosView[i] as Grid;
                    if (item != null)
                    {
                        CarregarProdutoGridNaView(item, ListaProdutos[0].Produtos[i]);
                        Thread.Sleep(35);
                    }
                }
                Thread.Sleep(200);
                DialogProgressThread(false);

            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Fills every cell of category indice in the given grid on a background thread, without
        /// touching the progress dialog or the window counters.
        /// </summary>
        private void CarregarProximosProdutos_TerceiraPagina(int indice, Grid.IGridList<View> produtosView)
        {
            new Thread(new ThreadStart(() =>
            {
                for (int i = 0; i < ListaProdutos[indice].Produtos.Count; ++i)
                {
                    var item = produtosView[i] as Grid;
                    if (item != null)
                    {
                        CarregarProdutoGridNaView(item, ListaProdutos[indice].Produtos[i]);
                        Thread.Sleep(35);
                    }
                }

            }))
            { IsBackground = true }.Start();
        }
        #endregion

        #region Carregar itens SEGUNDA PAGINA

        private void PrimeiraCarga_SegundaPagina(List<CategoriaGridViewModels> lista)
        {
            isScrolledParcial = false;

            quantidadeInicial = 0;
            quantidadeFinal = 0;
            quantidadeExecutada = 1;

            ListaProdutos = lista;
            TodosProdutosGridItem = new List<Grid>();
            TodosProduto = new List<Produto>();

            new Thread(new ThreadStart(() =>
            {
                for (int i = 0; i < lista.Count; ++i)
                {
                    for (int j = 0; j < ListaProdutos[i].Produtos.Count; ++j)
                    {
                        TodosProduto.Add(ListaProdutos[i].Produtos[j]);
                        TodosProdutosGridItem.Add((lista[i].ProdutoGrid.ContainerGrid.Children[j] as Grid));
                    }
                }

                // Both branches give quantidadeProdutosParaCarregar, so every batch has that size.
                quantidadeProdutosParaCarregarAux = TodosProduto.Count < quantidadeProdutosParaCarregar ? quantidadeProdutosParaCarregar : quantidadeProdutosParaCarregar * 1;
                // The first window ends at the smaller of batch size and total: with a batch of 10
                // and 23 products it is [0, 10).
                quantidadeFinal = TodosProduto.Count >= quantidadeProdutosParaCarregarAux ? quantidadeProdutosParaCarregarAux : TodosProduto.Count;
                CarregarProximosProdutos_SegundaPagina();
            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Loads the current window, then moves it forward. Trace with 23 products and a batch of
        /// 10: the first call loads 0–10, then the next window is 10–20. The second call loads
        /// 10–20, then the window becomes 20–23 because 30 exceeds 23. isScrolledParcial2 stays
        /// true after the first two calls and becomes false after the third, since 23 is not less
        /// than 23.
        /// </summary>
        private void CarregarProximosProdutos_SegundaPagina()
        {
            new Thread(new ThreadStart(() =>
            {
                DialogProgressThread(true);

                for (int i = quantidadeInicial; i < quantidadeFinal; ++i)
                {
                    CarregarProdutoGridNaView(TodosProdutosGridItem[i], TodosProduto[i]);
                    Thread.Sleep(35);
                }

                isScrolledParcial2 = quantidadeFinal < TodosProduto.Count ? true : false;
                quantidadeInicial = quantidadeFinal;

                if (quantidadeFinal + quantidadeProdutosParaCarregarAux > TodosProduto.Count)
                {
                    quantidadeFinal = TodosProduto.Count;
                }
                else
                {
                    quantidadeFinal += quantidadeProdutosParaCarregarAux;
                }

                DialogProgressThread(false);

                // Uses the run count before it is incremented, so each call adds the height of one
                // more batch of card rows.
                alturaParcial = (AlturaCardProduto + AlturaMargemCard) * (quantidadeProdutosParaCarregarAux / ColumnCount) * quantidadeExecutada;
                quantidadeExecutada++;


            }))
            { IsBackground = true }.Start();
        }
        #endregion

        /// <summary>
        /// Builds a card on the main thread, because views may only be changed there. It takes the
        /// same steps the Completo builder does inline: tap handler, card content, and registration
        /// with ManagerControlsCarrinho.
        /// </summary>
        private void CarregarProdutoGridNaView(Grid item, Produto produto)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                item.GestureRecognizers.Add(AddEventToItemGrid());
                item.Children.Add(CreateAndSetProdutoInControl(produto));

                ManagerProdutoAddSalve(item, produto);

                // Children[0] is the card added just above, because ItemGrid cells start with no
                // children.
                ItemContainer = new ItemGridContainer(item, item.Children[0] as StackLayout);
                ItemContainer.SetObjetcProduto(produto);
                ManagerControlsCarrinho.Add(ItemContainer);
            });
        }

        #region

        /// <summary>
        /// Ceiling division of products by columns. A ColumnCount of 0 throws
        /// DivideByZeroException, and 0 products give 0 rows.
        /// </summary>
        private int GetLengthRowOfList(int CountList, int ColumnCount)
        {
            int Length = CountList / ColumnCount;
            return (CountList % ColumnCount != 0) ? Length + 1 : Length;
        }

        /// <summary>
        /// Create Grid de duas colunas
        /// Browse_view
        /// </summary>
        private void Create_DefinitionGridViewList(Grid gridLayout, int RowCount, int ColumnCount)
        {
            // Every row gets the fixed card height. Columns use the default star width, so they
            // share the grid width equally.
            for (int i = 0; i < RowCount; ++i)
            {
                gridLayout.RowDefinitions.Add(new RowDefinition { Height = AlturaCardProduto });
            }

            for (int i = 0; i < ColumnCount; ++i)
            {
                gridLayout.ColumnDefinitions.Add(new ColumnDefinition());
            }
        }

        /// <summary>
        /// ETAPA FINAL
        /// </summary>
        private void Create_LayoutGridViewListParcial(Grid gridLayout, ObservableCollection<Produto> listaProduto, int RowCount, int ColumnCount)
        {
            // Adds empty white cells in row-major order and stops at the last product, leaving the
            // rest of the final row empty. With 5 products and 2 columns the cells go at (0,0),
            // (1,0), (0,1), (1,1) and (0,2). The content is filled in later by the batch loaders.
            int posicao = 0;
            for (int row = 0; row < RowCount; ++row)
            {
                for (int col = 0; col < ColumnCount; ++col)
                {
                    if (posicao >= listaProduto.Count) break;

                    var produto = listaProduto[posicao];
                    posicao += 1;
                    var item = ItemGrid();
                    gridLayout.Children.Add(item, col, row);
                }
            }
            MainLayout.Children.Add(gridLayout);
        }

        /// <summary>
        /// ETAPA FINAL
        /// </summary>
        private void Create_LayoutGridViewListCompleto(Grid gridLayout, ObservableCollection<Produto> listaProduto, int RowCount, int ColumnCount)
        {
            // Same placement as the Parcial builder, but each cell gets its tap handler, card and
            // cart container on the calling thread right away.
            int posicao = 0;
            for (int row = 0; row < RowCount; ++row)
            {
                for (int col = 0; col < ColumnCount; ++col)
                {
                    if (posicao >= listaProduto.Count) break;

                    var produto = listaProduto[posicao];
                    posicao += 1;

                    var item = ItemGrid();
                    item.GestureRecognizers.Add(AddEventToItemGrid());
                    item.Children.Add(CreateAndSetProdutoInControl(produto));
                    gridLayout.Children.Add(item, col, row);

                    ManagerProdutoAddSalve(item, produto);

                    ItemContainer = new ItemGridContainer(item, item.Children[0] as StackLayout);
                    ItemContainer.SetObjetcProduto(produto);
                    ManagerControlsCarrinho.Add(ItemContainer);
                }
            }
            MainLayout.Children.Add(gridLayout);
        }

        /// <summary>
        /// ETAPA PENULTIMA
        /// </summary>
        private TapGestureRecognizer AddEventToItemGrid()
        {
            // Evento do click em item do grid
            TapGestureRecognizer tap = new TapGestureRecognizer();
            // Looks up the product by the id held in the tapped card's container, then opens the
            // product dialog. When offline, only the alert is shown.
            tap.Tapped += (sender, e) =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Clears the previous product's image before the new one loads.
                    FotoProduto_Dialog_image.Source = null;

                    GridCliked = (Grid)sender;
                    ItemContainer = new ItemGridContainer(GridCliked, GridCliked.Children[0] as StackLayout);
                    produto = null;
                    produto = produtoViewModel.GetProduto(ItemContainer.id);

                    GetProduto();
                }
                else
                    DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            };

            return tap;
        }

        /// <summary>
        /// Hides the club price, description and club image, then requests the product summary by
        /// IdProdutoGenerico. Qtd_Anterior records the quantity at the moment the dialog opens. A
        /// null product, meaning the id was not found, shows an alert instead.
        /// </summary>
        private void GetProduto()
        {
            if (produto != null)
            {
                LoadImageProdutoInDialog();

                InfoPreco_Clube_Dialog_StackLayout.IsVisible = false;
                Descricao_Dialog_Label.IsVisible = false;
                Foto_Clube_Image.IsVisible = false;

                RecuperarProdutoResumido_Web(produto.IdProdutoGenerico);
                ItemContainer.SetObjetcProduto(produto);
                produto.Qtd_Anterior = produto.Qtd;

                SetProdutoInDialog();
                SetIconFavorito();
                ShowDialogProduto(true);
            }
            else
            {
                DisplayAlert("Atençao", "Não foi possível recuperar o produto selecionado.", "Ok");
            }
        }

        private void LoadImageProdutoInDialog()
        {
            new Thread(new ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    FotoProduto_Dialog_image.Source = null; // Resetando propriedade em dialogprodutos
                    // The dialog loads the image from the URL with "app" replaced by "site".
                    // String.Replace changes every occurrence, not only the first. An empty or
                    // non-absolute UrlFoto leaves the image empty.
                    if (Uri.TryCreate(produto.UrlFoto.Replace("app", "site"), UriKind.Absolute, out Uri urlFoto))
                        FotoProduto_Dialog_image.Source = new UriImageSource { CachingEnabled = false, Uri = urlFoto };
                });
            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Returns a plain white Grid with no children; the card loaders rely on it starting empty.
        /// </summary>
        private Grid ItemGrid()
        {
            Grid gridResumo = new Grid();
            gridResumo.BackgroundColor = Color.White;

            return gridResumo;
        }

        /// <summary>
        /// Gerencia o carregamento da foto na pagina, carradado de forma assincrona.
        /// </summary>
        private async void LoadImageAsync(Image image, string urlImage)
        {
            // If urlImage is not an absolute URI, url is left null and the source is still created
            // with it.
            Uri.TryCreate(urlImage, UriKind.Absolute, out Uri url);

            // The source is created on a thread-pool task, and the await resumes on the captured
            // context before it is assigned.
            image.Source = await Task.Factory.StartNew(() =>
            {
                return new UriImageSource { CachingEnabled = false, Uri = url };
            });
        }

        private void LoadImageThread(Image image, string urlImage)
        {
            new Thread(new ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Uses the Uri constructor directly, so it needs an absolute URL string to
                    // succeed.
                    image.Source = new UriImageSource { CachingEnabled = false, Uri = new Uri(urlImage) };
                });
            })).Start();
        }
        #endregion
    }
}
