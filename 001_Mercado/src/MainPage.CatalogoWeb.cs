/*
 * Loads and shows the shop catalogue from a web service: the home sections, banners, a
 * department's sections and groups, a group's products page by page, search results and search
 * suggestions. The page has three layouts: MainLayout for home, SecondLayout for sections and
 * search results, and TerceiraLayout for a product list. Most requests share one shape: check
 * connectivity, start a thread that only posts work to the main thread, build the URL with
 * http.GetUrl, open a WebClient on http.proxy, start the async transfer and attach a completion
 * handler. Each handler marshals back to the main thread, reads the "result" JSON, reloads the
 * matching AppData list and rebuilds a layout. The shared fields http, pagina, idGrupo, isScrolled
 * and controlaListaSugestoes carry state from a request to its response, from a group's first page
 * to its scroll pages, and from a tapped suggestion to the next text change.
 */
using Mercado.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace Mercado
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Only non-null text is handled; null text just takes focus off the bar. With suggestions
        /// enabled, more than two characters requests suggestions and an empty bar shows the
        /// most-searched words. One or two characters do nothing, so "ar" sends no request while
        /// "arr" does. When controlaListaSugestoes is false, the change only hides the suggestion
        /// grid.
        /// </summary>
        private void Pesquisa_SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                if (controlaListaSugestoes)
                {
                    if (e.NewTextValue.Length > 2)
                    {
                        IsMostrarSugestao = true;
                        // The request uses the bar's current Text, which for this event matches
                        // e.NewTextValue.
                        RecuperarSugestoesPesquisa_Web(Pesquisa_SearchBar.Text);
                    }
                    else if (e.NewTextValue.Length == 0)
                    {
                        GerenciarRecuperacaoPalavrasMaisPesquisadas();
                    }
                }
                else
                {
                    ListaSugestoes_Pesquisa_Grid.IsVisible = false;
                }

                // Suggestions are re-enabled after every non-null change, so the suppression set
                // by a tapped suggestion covers only the one text change that the tap causes.
                controlaListaSugestoes = true;
            }
            else
            {
                // A null NewTextValue only unfocuses the bar, with no suggestion handling.
                Pesquisa_SearchBar.Unfocus();
            }
        }

        /// <summary>
        /// Clears the suggestion flag, hides the suggestion grid and drops focus from the bar so
        /// the keyboard and list are out of the way while a search runs.
        /// </summary>
        private void DesativaSugestaoTemporariamenteParaRealizarPequisa()
        {
            IsMostrarSugestao = false;
            ListaSugestoes_Pesquisa_Grid.IsVisible = false;
            Pesquisa_SearchBar.Unfocus();
        }

        /// <summary>
        /// Only EntidadePesquisa items are acted on. The flag is cleared before Text is set, so the
        /// TextChanged raised by that assignment hides the grid and sends no new suggestion request
        /// for the chosen word.
        /// </summary>
        private void Sugestao_PalavrasPesquisa_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is EntidadePesquisa new_pesquisa)
            {
                controlaListaSugestoes = false;
                ListaSugestoes_Pesquisa_Grid.IsVisible = false;
                // Trim strips surrounding whitespace from the label before it becomes the search
                // term.
                Pesquisa_SearchBar.Text = new_pesquisa.label.Trim();
                // Runs the search as if the button were pressed, passing null for both sender and
                // event args.
                Pesquisa_SearchButtonPressed(null, null);
            }
        }

        /// <summary>
        /// Opens the search view: empties both product layouts, shows the second view with the
        /// search bar only when isVisibleDialogText is true, and loads the most-searched words.
        /// When offline, it only shows an alert and leaves the view unchanged.
        /// </summary>
        private void ManagerPaginaPesquisa(bool isVisibleDialogText)
        {
            if (CrossConnectivity.Current.IsConnected)
            {

                // The background thread does no work of its own; every UI change runs through
                // BeginInvokeOnMainThread. IsBackground keeps the thread from holding the process
                // open.
                new Thread(new ThreadStart(() =>
                    {
                        //ZERA AS INFORMAÇÕES DAS PÁGINAS CARREGADAS. 
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Both layouts are cleared so the search view never shows products
                            // left over from a department, group or banner list.
                            SecondLayout.Children.Clear();
                            TerceiraLayout.Children.Clear();
                            MaisCategorias_LayoutViewSecond_Grid.IsVisible = false;
                            Pesquisa_SearchBar.Text = string.Empty;

                            ShowDialogProduto(false);

                            Lista_Departamentos_View.IsVisible = false;
                            // The search grid follows the parameter, so callers can open the
                            // second view with or without the search box.
                            Pesquisa_Grid.IsVisible = isVisibleDialogText;

                            LayoutView_main.IsVisible = false;
                            LayoutView_Second.IsVisible = true;

                            // Re-enables suggestions and drops the old suggestion items, so the
                            // next keystrokes start from an empty list.
                            controlaListaSugestoes = true;
                            ListaSugestoes_Pesquisa_Grid.IsVisible = false;
                            Sugestao_PalavrasPesquisa_ListView.ItemsSource = null;

                            GerenciarVisibilidadeBanner2(false);

                            if (isVisibleDialogText == true)
                            {
                                // Focus is requested only when the search box is meant to be
                                // visible.
                                Pesquisa_SearchBar.Focus();
                            }

                            // Runs after Text was set to string.Empty, so the empty-text check
                            // inside GerenciarRecuperacaoPalavrasMaisPesquisadas passes.
                            GerenciarRecuperacaoPalavrasMaisPesquisadas();
                        });

                    })
                )
                { IsBackground = true }.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Shows the cached most-searched words while the bar is empty. It fetches them when the
        /// cache is still null and shows nothing when the cache is an empty list. The grid is
        /// hidden first, so the null and empty cases leave it hidden.
        /// </summary>
        private void GerenciarRecuperacaoPalavrasMaisPesquisadas()
        {
            // A null Text does not equal string.Empty, so nothing happens in that case.
            if (Pesquisa_SearchBar.Text == string.Empty)
            {
                ListaSugestoes_Pesquisa_Grid.IsVisible = false;

                if (palavrasMaisPesquisadas == null)
                {
                    RecuperarPalavrasMaisPesquisadas_Web();
                }
                else if (palavrasMaisPesquisadas.Count > 0)
                {
                    // Setting ItemsSource to null first makes the next line a real change:
                    // assigning the same list instance again would not be treated as a new value,
                    // and the ListView would not rebind.
                    Sugestao_PalavrasPesquisa_ListView.ItemsSource = null;
                    Sugestao_PalavrasPesquisa_ListView.ItemsSource = palavrasMaisPesquisadas;
                    ListaSugestoes_Pesquisa_Grid.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Only Android loses the navigation bar; other platforms keep the default.
        /// </summary>
        private void ManagerDevice()
        {
            string device = Xamarin.Forms.Device.RuntimePlatform;

            if (device == Device.Android)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }

        /// <summary>
        /// Pushes the order-completion page on the navigation stack.
        /// </summary>
        private async void LoadPageFinalizaPedido()
        {
            await Navigation.PushAsync(new FinalizaPedido_Page());
        }

        /// <summary>
        /// Has three outcomes. If Storage.CodigoDepartamento is 0, it returns to the home view and
        /// resets both the Second and Terceira lists. If the department code is non-zero and Title
        /// is not "Produtos", it only calls HideSearchControl. Otherwise it returns to the
        /// department's SecondLayout and discards the Terceira list. For example, with code 3 and
        /// Title "Resultado" the tap only hides the search; with code 3 and Title "Produtos" it
        /// shows the department sections again.
        /// </summary>
        public void Home_ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Storage.CodigoDepartamento == 0)
                {
                    this.Title = "Produtos";
                    // The scroll is started but not awaited, so it runs alongside the layout
                    // changes below.
                    mainScroll.ScrollToAsync(0, 0, false);

                    // Both the Second and Terceira lists are reset when going back home, because
                    // neither belongs to the home view; an emptied SecondLayout lets Back from a
                    // later list return home.
                    AppData.StartSecond();
                    AppData.StartTerceira();
                    SecondLayout.Children.Clear();

                    ShowDialogProduto(false);

                    LayoutView_main.IsVisible = true;
                    LayoutView_Second.IsVisible = false;
                    TerceiraLayout.IsVisible = false;
                    ListaSugestoes_Pesquisa_Grid.IsVisible = false;

                    // Runs after the visibility switches, once the home view is the one on screen.
                    UptadeDataOnBackPage();
                }
                else if (Title != "Produtos")
                {
                    // Title is "Produtos" only on the department and home product views, so any
                    // other title means a search, banner or group list is showing.
                    HideSearchControl();
                }
                else
                {
                    Title = "Produtos";
                    // Unlike the home branch, this scrolls paginacao_ScrollView, which holds the
                    // department's layouts.
                    paginacao_ScrollView.ScrollToAsync(0, 0, false);

                    ShowDialogProduto(false);

                    // Only the Terceira list is reset; the Second list still holds the
                    // department's sections that are shown again here.
                    AppData.StartTerceira();
                    LayoutView_main.IsVisible = false;
                    SecondLayout.IsVisible = true;
                    TerceiraLayout.IsVisible = false;
                    ListaSugestoes_Pesquisa_Grid.IsVisible = false;
                    paginacao_ScrollView.IsVisible = true;

                    UptadeDataOnBackPage();
                }

                // Runs after every branch, including the one that only hides the search.
                GerenciarVisibilidadeBanner2(true);
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Pushes the login page on the navigation stack.
        /// </summary>
        private async void LoginEntrarToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new Login_Page());
        }

        /// <summary>
        /// Awaits the home sections for the current company, then rebuilds MainLayout on the main
        /// thread. A null list shows a "NULL" alert, and any exception from the request shows an
        /// "ERRO" alert. Both failure paths close the progress dialog. When offline, only an alert
        /// is shown.
        /// </summary>
        private async void RecuperarProdutosHomeAsync()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // http is created here only when missing. The GET-based methods below call
                    // http.GetUrl without this check, so they need an instance made here or by a
                    // search first.
                    if (http == null)
                    {
                        http = new BaseServer();
                    }

                    // Example: with IdEmpresa 7 the path is "Produtos.svc/getHome?codEmpresa=7".
                    List<EntidadeSecaoProdutos> s = await http.GetHttpAsync("Produtos.svc/getHome?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString());

                    if (s != null)
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The progress dialog covers only the rebuild of the views, not
                                // the request itself.
                                DialogProgress(true);

                                // StartMain runs before the load so the main list starts empty.
                                // LoadProdutos fills MainLayout, and only after that does
                                // CriaEventos_BarrasVejaMais_MainPage wire the "see more" bars.
                                AppData.StartMain();
                                AppData.Load_CategoriaGridViewModels_Main(s);
                                LoadProdutos(MainLayout, AppData.lista_CategoriaGrid_Main, true);
                                CriaEventos_BarrasVejaMais_MainPage();

                                Title = "Produtos";
                                // produtoViewModel is taken from AppData after the load, so it
                                // refers to the view model that was just built.
                                produtoViewModel = AppData.produtoViewModel;
                                UptadeDataOnBackPage();

                                MaisCategorias_LayoutViewSecond_Grid.IsVisible = false;

                                ManagerMarginManGrid();
                                DialogProgress(false);

                                // Push events and the unread-message count are handled only after
                                // a successful home load.
                                ExecutaEventosPush();
                                SetQuantidadeMensagemNaoLida();
                            });
                        })).Start();
                    }
                    else
                    {
                        await DisplayAlert("Atenção", "Não foi possível recuperar os produtos da Home - NULL", "Entendi");
                        DialogProgress(false);
                    }
                }
                catch (Exception)
                {
                    await DisplayAlert("Atenção", "Não foi possível recuperar os produtos da Home - ERRO", "Entendi");
                    DialogProgress(false);
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Requests the banners for the current company; RespostaWeb_RecuperarBanners handles the
        /// reply. Offline it does nothing and shows no alert. An exception while building or
        /// starting the request shows an alert.
        /// </summary>
        public void RecuperarBanners_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string url = http.GetUrl("Empresa.svc/getBanners?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString());

                            // CreateWebClientGET prepares http.proxy, which the next two lines use
                            // to start the download and attach the completion handler.
                            http.CreateWebClientGET();

                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += RespostaWeb_RecuperarBanners;
                        }
                        catch (Exception)
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar os Bannes.", "Ok");
                        }
                    });
                }))
                { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Parses the banner list into the banners field and builds the carousel. Any exception is
        /// swallowed without a message, including the one e.Result raises when the download failed,
        /// so a failed load leaves the carousel as it was.
        /// </summary>
        private void RespostaWeb_RecuperarBanners(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The list is read from the "result" property of the JSON reply; a null
                        // outcome skips the carousel.
                        banners = JsonManager.DeserializeObject<List<EntidadeBanner>>(e.Result, "result") as List<EntidadeBanner>;

                        if (banners != null)
                        {
                            //No desktop são usadas as imagens do site em vez das do app.
                            if (Device.Idiom == TargetIdiom.Desktop)
                            {
                                //Realiza a troca da palavra app por site.
                                for (int i = 0; i < banners.Count; i++)
                                {
                                    // Example: ".../app/b1.jpg" becomes ".../site/b1.jpg". Replace
                                    // changes every occurrence of the substring in the URL.
                                    banners[i].UrlImagem = banners[i].UrlImagem.Replace("app", "site");
                                }
                            }

                            //Carrega o carrosels dos banners.
                            BannerMainCarrousel(5);
                        }
                    }
                    catch (Exception)
                    {

                    }
                });
            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Loads every product of one banner into TerceiraLayout. isScrolled is cleared so no
        /// scroll paging runs for a banner list, and the old Terceira views are removed before the
        /// request starts. Offline it only shows an alert.
        /// </summary>
        private void RecuperarProdutosBanner_Web(int idBanner)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        isScrolled = false;
                        DialogProgress(true);
                        TerceiraLayout.Children.Clear();

                        try
                        {
                            // Example: idBanner 4 and IdEmpresa 7 give
                            // "Produtos.svc/getTodosProdutosBanner?codBanner=4&codEmpresa=7".
                            string url = http.GetUrl(string.Format("Produtos.svc/getTodosProdutosBanner?codBanner={0}&codEmpresa={1}", idBanner, StorageEmpresa.IdEmpresa));
                            // pagina advances after every product request in this file, this one
                            // included.
                            pagina++;

                            http.CreateWebClientGET();

                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += RespostaWeb_RecuperarProdutosBanner;
                        }
                        catch (Exception)
                        {
                            // The dialog opened above is closed here because no completion handler
                            // will run after a failed start.
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível carregar os produtos do banner selecionado.", "Ok");
                        }
                    });
                }))
                { IsBackground = true }.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Parses the banner's products, converts them to Produto items and shows them in
        /// TerceiraLayout titled "Produtos Banner". A null list or an exception shows an alert.
        /// </summary>
        private void RespostaWeb_RecuperarProdutosBanner(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        List<EntidadeProduto> produtos = JsonManager.DeserializeObject<List<EntidadeProduto>>(e.Result, "result") as List<EntidadeProduto>;

                        if (produtos != null)
                        {
                            paginacao_ScrollView.ScrollToAsync(0, 0, false);
                            // AppData.Cast turns the EntidadeProduto list into the
                            // ObservableCollection that the Terceira load takes.
                            ObservableCollection<Models.Produto> list = AppData.Cast(produtos);

                            StartVejaMais(AppData.produtoGridControl, true);

                            SecondLayout.IsVisible = false;
                            TerceiraLayout.IsVisible = true;

                            // StartTerceira runs before the load so the list holds only this
                            // banner's products.
                            AppData.StartTerceira();
                            AppData.Load_CategoriaGridViewModels_Terceiro(list);
                            LoadProdutos(TerceiraLayout, AppData.lista_CategoriaGrid_Terceira, true);

                            Title = "Produtos Banner";
                            MaisCategorias_LayoutViewSecond_Grid.IsVisible = false;

                            UptadeDataOnBackPage();
                            GerenciarVisibilidadeBanner2(false);
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível carregar os produtos relacionado ao banner selecionado.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar os produtos relacionado ao banner selecionado.", "Ok");
                    }

                    // Runs after success and after both failure paths, as does closing the
                    // progress dialog.
                    IsPageOfertasToHome = true;
                    DialogProgress(false);
                });
            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Awaits the selected department's sections and rebuilds SecondLayout, then requests that
        /// department's groups. An empty reply returns home only when Storage.CodigoDepartamento is
        /// 0; otherwise it just closes the dialog. A null reply shows an alert.
        /// </summary>
        private async void RecuperarSecaoProdutoGruposAsync_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    DialogProgress(true);
                    // DialogProgress is opened before the await. If the request throws, the outer
                    // catch closes the dialog and shows a message.
                    List<EntidadeSecaoProdutos> s = await http.GetHttpAsync(string.Format("Produtos.svc/getSecoesDepartamento?departamentoId={0}&codEmpresa={1}", AppData.produtoGridControl.IdDepartamento, StorageEmpresa.IdEmpresa));

                    new Thread(new ThreadStart(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                if (s != null)
                                {
                                    if (s.Count > 0)
                                    {
                                        paginacao_ScrollView.ScrollToAsync(0, 0, false);

                                        StartVejaMais(AppData.produtoGridControl, true);

                                        TerceiraLayout.IsVisible = false;
                                        SecondLayout.IsVisible = true;

                                        // StartSecond runs before the load so the Second list
                                        // holds only this department's sections; the "see more"
                                        // bar events are wired after LoadProdutos fills
                                        // SecondLayout.
                                        AppData.StartSecond();
                                        AppData.Load_CategoriaGridViewModels_Second(s);
                                        LoadProdutos(SecondLayout, AppData.lista_CategoriaGrid_Second, true);
                                        CriaEventos_BarrasVejaMais_MainPage_SecondLayout();

                                        Title = AppData.produtoGridControl.Nomegrupo;
                                        // The groups request starts only after the sections are on
                                        // screen, so the "MAIS EM" label and groups follow a
                                        // successful section load.
                                        RecuperarGrupos_Web();
                                        UptadeDataOnBackPage();
                                        GerenciarVisibilidadeBanner2(true);
                                    }
                                    else
                                    {
                                        //Volta para o inicio caso retorne sem produtos!
                                        if (Storage.CodigoDepartamento == 0)
                                        {
                                            // Reuses the home toolbar handler with null arguments;
                                            // with the department code at 0 it takes that
                                            // handler's home branch.
                                            Home_ToolbarItem_Clicked(null, null);
                                        }
                                    }
                                }
                                else
                                {
                                    DisplayAlert("Atenção", "Não foi possível carregar os produtos do grupo.", "Ok");
                                }
                            }
                            catch (Exception)
                            {
                                DisplayAlert("Atenção", "Não foi possível carregar os produtos do grupo.", "Ok");
                            }

                            // Closes the dialog after every inner outcome, including the empty and
                            // null replies.
                            DialogProgress(false);
                        });
                    })).Start();
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    await DisplayAlert("Atenção", "Não foi possível carregar os produtos do grupo.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Requests the groups that have products for the current company and for the department in
        /// AppData.produtoGridControl; RespostaWeb_RecuperarGrupos_Web handles the reply. Offline
        /// it only shows an alert.
        /// </summary>
        private void RecuperarGrupos_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string url = http.GetUrl(string.Format("Produtos.svc/getGruposComProdutos?codEmpresa={0}&codDepartamento={1}", StorageEmpresa.IdEmpresa, AppData.produtoGridControl.IdDepartamento));

                            http.CreateWebClientGET();

                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += RespostaWeb_RecuperarGrupos_Web;
                        }
                        catch (Exception)
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar os grupos do departamento.", "Ok");
                        }
                    });
                }))
                { IsBackground = true }.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Parses the department's groups, titles the section and hands the list to
        /// InsetOfertaGrupo and then UpdateGrupos. A null list or an exception shows an alert.
        /// </summary>
        private void RespostaWeb_RecuperarGrupos_Web(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        List<EntidadeGrupo> grupos = JsonManager.DeserializeObject<List<EntidadeGrupo>>(e.Result, "result") as List<EntidadeGrupo>;

                        if (grupos != null)
                        {
                            // The whole formatted text is upper-cased, so a group named "Bebidas"
                            // gives "MAIS EM BEBIDAS".
                            MaisCaterias_Label.Text = string.Format("MAIS EM {0}", AppData.produtoGridControl.Nomegrupo).ToUpper();

                            InsetOfertaGrupo(grupos);

                            UpdateGrupos(grupos);
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar os grupos do departamento.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar os grupos do departamento.", "Ok");
                    }
                });
            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Starts a group's product list. idGrupo is kept for later scroll requests, isScrolled
        /// stays false until the reply decides whether more pages exist, and TerceiraLayout is
        /// emptied. The request uses pagina as it stands, since this method does not reset it.
        /// </summary>
        private void RecuperarProdutosGrupo_Web(int grupoId)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        isScrolled = false;

                        idGrupo = grupoId;

                        DialogProgress(true);

                        TerceiraLayout.Children.Clear();

                        try
                        {
                            // Example: grupoId 12, pagina 1 and quantidadeProdutosParaCarregar 20
                            // request page 1 of 20 items with ordenacao 0; pagina then becomes 2
                            // for the next scroll request.
                            string url = http.GetUrl(string.Format("Produtos.svc/getProdutosGrupo?grupoId={0}&pagina={1}&quant={2}&ordenacao={3}&codEmpresa={4}", grupoId, pagina, quantidadeProdutosParaCarregar, 0, StorageEmpresa.IdEmpresa));
                            pagina++;

                            http.CreateWebClientGET();

                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += RespostaWeb_RecuperarProdutosGrupo;
                        }
                        catch (Exception)
                        {
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível recuperar os produtos.", "Ok");
                        }
                    });
                }))
                { IsBackground = true }.Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Parses one section of the group's products and shows it in TerceiraLayout under
        /// NomegrupoAux. A reply with no products shows a message and stops paging. A null reply or
        /// an exception shows an alert. The progress dialog closes in every case.
        /// </summary>
        private void RespostaWeb_RecuperarProdutosGrupo(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        EntidadeSecaoProdutos grupo = JsonManager.DeserializeObject<EntidadeSecaoProdutos>(e.Result, "result") as EntidadeSecaoProdutos;

                        if (grupo != null)
                        {
                            if (grupo.Produtos.Count > 0)
                            {
                                paginacao_ScrollView.ScrollToAsync(0, 0, false);

                                // Converts the server's EntidadeProduto items into the Produto
                                // collection used by the Terceira list.
                                ObservableCollection<Models.Produto> list = AppData.Cast(grupo.Produtos);

                                StartVejaMais(AppData.produtoGridControl, true);

                                SecondLayout.IsVisible = false;
                                TerceiraLayout.IsVisible = true;

                                AppData.StartTerceira();
                                AppData.Load_CategoriaGridViewModels_Terceiro(list);
                                LoadProdutos(TerceiraLayout, AppData.lista_CategoriaGrid_Terceira, true);

                                Title = AppData.produtoGridControl.NomegrupoAux;

                                // A full page means more may follow. With quant 20, a reply of 20
                                // products sets isScrolled to true and allows a scroll request,
                                // while 13 products set it to false.
                                isScrolled = (grupo.Produtos.Count == quantidadeProdutosParaCarregar) ? true : false;

                                // The "more categories" grid is hidden only when the group's
                                // auxiliary name is exactly "Produtos".
                                if (AppData.produtoGridControl.NomegrupoAux == "Produtos")
                                {
                                    MaisCategorias_LayoutViewSecond_Grid.IsVisible = false;
                                }

                                UptadeDataOnBackPage();
                                GerenciarVisibilidadeBanner2(false);
                            }
                            else
                            {
                                //Nenhum produto encontrado.
                                isScrolled = false;

                                // The store name is used as the alert title for the empty-group
                                // case.
                                DisplayAlert(StorageEmpresa.NomeLoja, "Não há produtos neste grupo.", "Ok");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar os produtos.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar os produtos.", "Ok");
                    }
                    DialogProgress(false);
                });
            })).Start();
        }

        /// <summary>
        /// Requests the next page of the group saved in idGrupo, at the current pagina, then
        /// advances pagina. TerceiraLayout is not cleared here, unlike the first-page request.
        /// Offline it only shows an alert.
        /// </summary>
        private void RecuperarProdutosGruposScroll_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DialogProgress(true);

                        try
                        {
                            string url = http.GetUrl(string.Format("Produtos.svc/getProdutosGrupo?grupoId={0}&pagina={1}&quant={2}&ordenacao={3}&codEmpresa={4}", idGrupo, pagina, quantidadeProdutosParaCarregar, 0, StorageEmpresa.IdEmpresa));
                            pagina++;

                            http.CreateWebClientGET();

                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += RespostaWeb_RecuperarProdutosGruposScroll;
                        }
                        catch (Exception)
                        {
                            // No completion handler runs after a failed start, so the dialog is
                            // closed here.
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível recuperar os produtos.", "Ok");
                        }
                    });
                })).Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        /// <summary>
        /// Handles a scroll page. Compared with the first page, it does not scroll to the top or
        /// call StartVejaMais. It loads through Load_CategoriaGridViewModels_Scroll for the
        /// Terceira tab and passes false to LoadProdutos. An empty page just stops paging, with no
        /// message.
        /// </summary>
        private void RespostaWeb_RecuperarProdutosGruposScroll(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        EntidadeSecaoProdutos grupo = JsonManager.DeserializeObject<EntidadeSecaoProdutos>(e.Result, "result") as EntidadeSecaoProdutos;

                        if (grupo != null)
                        {
                            if (grupo.Produtos.Count > 0)
                            {
                                //Convert EntidadeProduto para Produto e add listas!
                                ObservableCollection<Models.Produto> list = AppData.Cast(grupo.Produtos);

                                SecondLayout.IsVisible = false;
                                TerceiraLayout.IsVisible = true;

                                AppData.StartTerceira();
                                AppData.Load_CategoriaGridViewModels_Scroll(list, PageAba.Tereceira);
                                LoadProdutos(TerceiraLayout, AppData.lista_CategoriaGrid_Terceira, false);

                                // The full-page rule matches the first page: with quant 20, a page
                                // of 20 keeps paging on and anything shorter ends it.
                                isScrolled = (grupo.Produtos.Count == quantidadeProdutosParaCarregar) ? true : false;

                                UptadeDataOnBackPage();
                                GerenciarVisibilidadeBanner2(false);
                            }
                            else
                            {
                                //Nenhum produto encontrado.
                                isScrolled = false;
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar os produtos.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar os produtos.", "Ok");
                    }
                    // Closes the dialog on every outcome of the scroll reply.
                    DialogProgress(false);
                });
            })).Start();
        }

        /// <summary>
        /// Posts the search term, company and device type to getPesquisa;
        /// RespostaWeb_RealizarPesquisaProdutos handles the reply. Offline it does nothing and
        /// shows no alert.
        /// </summary>
        private void RealizarPesquisaProdutos_Web(string palavra)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DialogProgress(true);
                        try
                        {
                            string url = http.GetUrl("Produtos.svc/getPesquisa");

                            DCPesquisa pesquisa = new DCPesquisa { CodEmpresa = StorageEmpresa.IdEmpresa, TermoPesquisa = palavra, Plataforma = FinalizaPedido_Page.GetTipoDispositivo() };
                            // The request body is the DCPesquisa serialised under the "pesquisa"
                            // key.
                            string dados = JsonManager.PostSerialize("pesquisa", pesquisa, typeof(DCPesquisa));

                            // The shared http is replaced by a fresh instance with a POST client,
                            // so later GET requests in this file build their URLs through this new
                            // object.
                            http = new BaseServer();
                            http.CreateWebClientPOST();
                            http.proxy.UploadStringAsync(new Uri(url), "POST", dados);
                            http.proxy.UploadStringCompleted += RespostaWeb_RealizarPesquisaProdutos;
                        }
                        catch (Exception)
                        {
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível realizar a pesquisa.", "Ok");
                        }
                    });
                })).Start();
            }
        }

        /// <summary>
        /// Parses the search reply as a list of sections and shows them in SecondLayout titled
        /// "Resultado", with the search box still visible. An empty list shows "no results", and a
        /// null list or an exception shows an error. The suggestion grid is hidden after every
        /// outcome.
        /// </summary>
        private void RespostaWeb_RealizarPesquisaProdutos(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        List<EntidadeSecaoProdutos> _secoesGrupos = JsonManager.DeserializeObject<List<EntidadeSecaoProdutos>>(e.Result, "result") as List<EntidadeSecaoProdutos>;

                        if (_secoesGrupos != null)
                        {
                            if (_secoesGrupos.Count > 0)
                            {
                                paginacao_ScrollView.ScrollToAsync(0, 0, false);

                                TerceiraLayout.IsVisible = false;
                                SecondLayout.IsVisible = true;
                                Pesquisa_Grid.IsVisible = true;
                                MaisCategorias_LayoutViewSecond_Grid.IsVisible = false;

                                // The static Second state of ProdutoGridControlModelView and the
                                // AppData Second list are both reset before the search sections
                                // are loaded.
                                ProdutoGridControlModelView.StarSecond();
                                AppData.StartSecond();
                                AppData.Load_CategoriaGridViewModels_Second_Pesquisa(_secoesGrupos);
                                LoadProdutos(SecondLayout, AppData.lista_CategoriaGrid_Second, true);

                                Title = "Resultado";

                                // Search results are not paged, so scroll paging stays off.
                                isScrolled = false;

                                UptadeDataOnBackPage();
                                GerenciarVisibilidadeBanner2(false);
                            }
                            else
                            {
                                DialogProgress(false);
                                //Informa que não há resultados para a pesquisa.
                                DisplayAlert("Atenção", "Sem resultados para a pesquisa realizada.", "Ok");
                            }
                        }
                        else
                        {
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível realizar a pesquisa.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DialogProgress(false);
                        DisplayAlert("Atenção", "Não foi possível realizar a pesquisa.", "Ok");
                    }

                    // Runs outside the try, so the suggestion grid is hidden even after a failure.
                    ListaSugestoes_Pesquisa_Grid.IsVisible = false;
                });
            })).Start();
        }

        /// <summary>
        /// Posts the partial term to the suggestion endpoint with the same DCPesquisa body as a
        /// search and a fresh http instance; RespostaWeb_RecuperarSugestoesPesquisa handles the
        /// reply. The text-changed handler calls it on each change once the text is longer than two
        /// characters. Offline it only shows an alert.
        /// </summary>
        private void RecuperarSugestoesPesquisa_Web(string palavra)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(new ThreadStart(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string url = http.GetUrl("Produtos.svc/suggestion");

                            DCPesquisa pesquisa = new DCPesquisa { CodEmpresa = StorageEmpresa.IdEmpresa, TermoPesquisa = palavra, Plataforma = FinalizaPedido_Page.GetTipoDispositivo() };
                            string dados = JsonManager.PostSerialize("pesquisa", pesquisa, typeof(DCPesquisa));

                            // Each suggestion request replaces the shared http with a new POST
                            // client, so every keystroke gets its own client instance.
                            http = new BaseServer();
                            http.CreateWebClientPOST();
                            http.proxy.UploadStringAsync(new Uri(url), "POST", dados);
                            http.proxy.UploadStringCompleted += RespostaWeb_RecuperarSugestoesPesquisa;
                        }
                        catch (Exception)
                        {
                            DisplayAlert("Atenção", "Não foi possível realizar a busca de palavras para a pesquisa.", "Ok");
                        }
                    });
                })).Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }
    }
}
