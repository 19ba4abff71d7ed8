/*
 * Partial of the main page that drives the home banner carousel, turns banner taps and "see more"
 * bar taps into product listing requests, opens subgroups, and loads more products as the user
 * scrolls. A banner timer is tied to the IdTimerBanner counter so each reload of the carousel
 * retires the previous timer. Tap handlers either set AppData.produtoGridControl or read its
 * department, reset pagina before group fetches, and set IsPesquisaBanner, which StartVejaMais
 * reads later to decide whether the more-categories grid is shown. Scrolling reads and updates a
 * set of counters (quantidadeInicial, quantidadeFinal, quantidadeExecutada, alturaParcial) to
 * decide when the next batch is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Set to true by banner tap branches that open a product listing; StartVejaMais reads it
        /// to hide the more-categories grid once and then clears it, but only when no department is
        /// selected.
        /// </summary>
        public bool IsPesquisaBanner; 
        /// <summary>
        /// Hooks the back and next arrow grids to their handlers. The work is posted from a
        /// background thread to the main thread, so the recognizers are added on the UI thread.
        /// Each call adds one more recognizer per grid, so one tap runs the handler once for every
        /// call made.
        /// </summary>
        private void SetEventButtonsCarrousel()
        {
            new Thread(() =>
            { 
                Device.BeginInvokeOnMainThread(()=>
                {
                    Back_Caroussel_ButtonGrid.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(Back_Caroussel_ButtonGrid_Clicked)
                    });
                    
                    Next_Caroussel_ButtonGrid.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(Next_Caroussel_ButtonGrid_Clicked)
                    });
                }); 
            }) {IsBackground = true}.Start();
        }
        /// <summary>
        /// Returns the banner under the carousel's current position, with a negative index clamped
        /// to 0: an Index of -1 gives banners[0].
        /// </summary>
        private EntidadeBanner GetEntidadeBanner()
        {
            // The carousel can report a negative index, so it is clamped before the list is
            // indexed.
            var index = carrousel.Index < 0 ? 0 : carrousel.Index;
            var retorno = banners[index];

            return retorno;
        }

        /// <summary>
        /// Steps the carousel back one banner and shows its image.
        /// </summary>
        private void Back_Caroussel_ButtonGrid_Clicked()
        {
            Caroussel_ImageControl.Source = carrousel.GetBackBanner().Source;
        }

        /// <summary>
        /// Steps the carousel forward one banner and shows its image.
        /// </summary>
        private void Next_Caroussel_ButtonGrid_Clicked()
        {
            Caroussel_ImageControl.Source = carrousel.GetNextBanner().Source;
        }
        
        /// <summary>
        /// Shows the carousel and starts automatic rotation every TimeNextBanner seconds. Each call
        /// takes a new token from IdTimerBanner; a timer whose token no longer matches returns
        /// false and stops. Example: the first call holds token 1, a second call raises
        /// IdTimerBanner to 2, so the first timer stops on its next tick and only the new one keeps
        /// rotating.
        /// </summary>
        private void BannerMainCarrousel(int TimeNextBanner)
        {
            // The pre-increment makes this call's token differ from every earlier one.
            var timerBanner = ++IdTimerBanner;
            IsBanners = carrousel.GetIsBanners();
            
            // The whole container is hidden when the carousel reports no banners, and nothing else
            // runs.
            Caroussel_Container.IsVisible = IsBanners;

            if (IsBanners)
            {
                Caroussel_ImageControl.Source = carrousel.GetFirstBanner().Source;
                
                // With one banner there is nothing to rotate, so the arrows are hidden and no
                // timer is started.
                if (banners.Count == 1)
                {
                    Back_Caroussel_ButtonGrid.IsVisible = false;
                    Next_Caroussel_ButtonGrid.IsVisible = false;
                    return;
                }

                // The timer repeats until the next reload of the home counts another one.
                Device.StartTimer(TimeSpan.FromSeconds(TimeNextBanner), () =>
                {
                    // A newer call has started its own timer; returning false ends this one.
                    if (timerBanner != IdTimerBanner)
                        return false;

                    // The image change is posted to the main thread because it touches a view.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Caroussel_ImageControl.Source = carrousel.GetNextBanner().Source;
                    });

                    // Returning true keeps the timer running for another interval.
                    return true;
                });
                
                // Arrows are shown only on the path with more than one banner.
                Back_Caroussel_ButtonGrid.IsVisible = true;
                Next_Caroussel_ButtonGrid.IsVisible = true;
            }
        }
       
        /// <summary>
        /// Resolves the tapped banner and routes it by Tipo. A group banner loads that group's
        /// products by the banner's Id; Tipo 0 needs a connection and an Evento, then switches on
        /// Evento.Metodo. Listing branches set IsPesquisaBanner so the next StartVejaMais hides the
        /// more-categories grid. Any method the switch does not handle, or any exception inside it,
        /// closes the progress dialog and opens the banner's Url outside the app.
        /// </summary>
        private async void Banner_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var retornoBanner = GetEntidadeBanner();

                if (retornoBanner != null)
                {
                    // A group banner goes straight to the group request, with no connectivity
                    // check and no Evento lookup.
                    if (retornoBanner.Tipo == (int)Constantes.TipoGrupo.GRUPO)
                    {
                        RecuperarProdutosBanner_Web(retornoBanner.Id);
                    }
                    else if (retornoBanner.Tipo == 0)
                    {
                        if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                        {
                            // Without an Evento only the progress dialog is closed.
                            if (retornoBanner.Evento != null)
                            {
                                try
                                {
                                    var opcao = retornoBanner.Evento.Metodo;
                                    switch (opcao)
                                    {
                                        // Looks the department up in the side menu by
                                        // ParamentroInt; when it is not found the banner's Url is
                                        // opened instead. The side menu is used here without a
                                        // null check, so a missing menu ends in the inner catch,
                                        // which also opens the Url.
                                        case MetodoEvento.Departamento:

                                            var departamento = CategoriasMasterDetailPageMaster.menuLateral.GetDepartamento(retornoBanner.Evento.ParamentroInt);

                                            if (departamento != null)
                                            {
                                                CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(departamento.CodDepartamento, departamento.NomeDepartamento);
                                            }
                                            else
                                            {
                                                await Xamarin.Essentials.Launcher.OpenAsync(retornoBanner.Url);
                                            }
                                            break;
                                        
                                        case MetodoEvento.Grupo:
                                            // The page counter is reset before a group request so
                                            // its results start at the first page, and the group
                                            // name is stored for the listing title.
                                            pagina = 0;
                                            AppData.produtoGridControl.NomegrupoAux = retornoBanner.Evento.ParamentroString;
                                            RecuperarProdutosGrupo_Web(retornoBanner.Evento.ParamentroInt);
                                            IsPesquisaBanner = true;
                                            break;
                                        
                                        case MetodoEvento.Pesquisar:
                                            // The search page is set up before the request is
                                            // sent.
                                            ManagerPaginaPesquisa(false);
                                            RealizarPesquisaProdutos_Web(retornoBanner.Evento.ParamentroString);
                                            break;
                                        
                                        case MetodoEvento.TodasOfertas:
                                            RecuperarTodasOfertas_Web(retornoBanner.Evento.ParamentroInt);
                                            IsPesquisaBanner = true;
                                            break;
                                        
                                        // The department offer variants differ only in the section
                                        // constant passed with the department id from
                                        // ParamentroInt.
                                        case MetodoEvento.TodasOfertasDepartamento:
                                            RecuperarTodosProdutosOfertaDepartamento_Web(retornoBanner.Evento.ParamentroInt, (int)Constantes.TipoOfertasSecaoDepartamento.OFERTAS);
                                            IsPesquisaBanner = true;
                                            break;
                                        
                                        case MetodoEvento.TodasOfertasExclusivas:
                                            RecuperarTodasOfertas_Web(retornoBanner.Evento.ParamentroInt);
                                            IsPesquisaBanner = true;
                                            break;
                                        
                                        case MetodoEvento.TodasOfertasExclusivasDepartamento:
                                            RecuperarTodosProdutosOfertaDepartamento_Web(retornoBanner.Evento.ParamentroInt, (int)Constantes.TipoOfertasSecaoDepartamento.EXCLUSIVAS);
                                            IsPesquisaBanner = true;
                                            break;
                                        
                                        case MetodoEvento.TodasOfertasClube:
                                            RecuperarTodasOfertas_Web(retornoBanner.Evento.ParamentroInt);
                                            IsPesquisaBanner = true;
                                            break;
                                        
                                        case MetodoEvento.TodasOfertasClubeDepartamento:
                                            RecuperarTodosProdutosOfertaDepartamento_Web(retornoBanner.Evento.ParamentroInt, (int)Constantes.TipoOfertasSecaoDepartamento.CLUBE);
                                            IsPesquisaBanner = true;
                                            break;
                                        
                                        case MetodoEvento.TodasOfertasAtacado:
                                            RecuperarTodosProdutosOfertaDepartamento_Web(retornoBanner.Evento.ParamentroInt, (int)Constantes.TipoOfertasSecaoDepartamento.ATACADO);
                                            IsPesquisaBanner = true;
                                            break;
                                        
                                        case MetodoEvento.TodasOfertasAtacadoDepartamento:
                                            RecuperarTodosProdutosOfertaDepartamento_Web(retornoBanner.Evento.ParamentroInt, (int)Constantes.TipoOfertasSecaoDepartamento.ATACADO);
                                            IsPesquisaBanner = true;
                                            break;
                                        
                                        // Opens a single product by the id in ParamentroInt, with
                                        // 0 as the second argument.
                                        case MetodoEvento.Produto:
                                            RecuperarUmProduto_Web(retornoBanner.Evento.ParamentroInt, 0);
                                            break;
                                        
                                        case MetodoEvento.MeusFavoritos:
                                            AbreMeusFavoritos();
                                            break;
                                        
                                        // The account pages open inside the app through the side
                                        // menu, with the banner's Url as the fallback when there
                                        // is no menu.
                                        case MetodoEvento.Cadastro:
                                            AbreXamarinPage("MeusDados", retornoBanner.Url);
                                            break;
                                        
                                        case MetodoEvento.MeusEndereco:
                                            AbreXamarinPage("MeusEnderecos", retornoBanner.Url);
                                            break;
                                        
                                        case MetodoEvento.MeusPedidos:
                                            AbreXamarinPage("MeusPedidos", retornoBanner.Url);
                                            break;
                                        
                                        // Methods without their own branch fall back to the
                                        // banner's Url.
                                        default:
                                            DialogProgress(false);
                                            OpenUrl(retornoBanner.Url);
                                            break;
                                    }
                                    
                                }
                                catch (Exception exception)
                                {
                                    // Any failure while dispatching the event falls back to
                                    // opening the banner's Url.
                                    DialogProgress(false);
                                    OpenUrl(retornoBanner.Url);
                                }
                                
                            }
                            else
                                DialogProgress(false);
                        }
                        else
                        {
                            // No request is made while offline; the user only gets this alert.
                            await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Outer fallback for failures outside the inner try, for example while resolving
                // the banner.
                DialogProgress(false);
                await DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível acessar o banner", "OK");
            }
        }

        /// <summary>
        /// Opens a Url with the system launcher. Any exception it throws is discarded, so callers
        /// never see a failure.
        /// </summary>
        private async void OpenUrl(string url)
        {
            try
            {
                await Xamarin.Essentials.Launcher.OpenAsync(url);
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// True when the side menu instance exists, which is what decides between in-app navigation
        /// and the Url.
        /// </summary>
        private bool IsCategoriasMasterDetailPageMasterNaoNull()
        {
            return CategoriasMasterDetailPageMaster.menuLateral != null;
        }
        
        /// <summary>
        /// Opens an account page by name in the side menu, or the Url outside the app when there is
        /// no menu.
        /// </summary>
        private async void AbreXamarinPage(string pagina, string url)
        {
            if (IsCategoriasMasterDetailPageMasterNaoNull())
            {
                CategoriasMasterDetailPageMaster.menuLateral.AbreDadosCliente(pagina);
            }
            else
            {
                await Xamarin.Essentials.Launcher.OpenAsync(url);
            }
        }

        #region CONFIGURAÇÃO BARRAS

        /// <summary>
        /// Adds a tap handler to the title container of each bar in the main layout. Each lambda
        /// captures its own loop item, so a tap reports the bar that was tapped. The loop runs on
        /// the main thread, posted from a background thread.
        /// </summary>
        private void CriaEventos_BarrasVejaMais_MainPage()
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    //CRIA OS EVENTOS DE CADA BARRA!
                    if (ProdutoGridControlModelView.ItemProdutoGridControl_Main.Count > 0)
                    {
                        foreach (var item in ProdutoGridControlModelView.ItemProdutoGridControl_Main)
                        {
                            item.CointanerTitulo.GestureRecognizers.Add(new TapGestureRecognizer
                            {
                                Command = new Command(() =>
                                {
                                    VejaMais_BarraMainPage_Clicked(item);
                                })
                            });
                        }
                    }
                });
            }) {IsBackground = true}.Start();
        }

        /// <summary>
        /// Same as the main layout version, for the second layout's bars. Here an empty list shows
        /// a "no products in this department" alert. This thread is not marked as background.
        /// </summary>
        private void CriaEventos_BarrasVejaMais_MainPage_SecondLayout()
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    //CRIA OS EVENTOS DE CADA BARRA!
                    if (ProdutoGridControlModelView.ItemProdutoGridControl_Second.Count > 0)
                    {
                        foreach (var item in ProdutoGridControlModelView.ItemProdutoGridControl_Second)
                        {
                            item.CointanerTitulo.GestureRecognizers.Add(new TapGestureRecognizer
                            {
                                Command = new Command(() =>
                                {
                                    VejaMais_BarraSecondLayout_Clicked(item);
                                })
                            });
                        }
                    }
                    else
                    {
                        DisplayAlert(StorageEmpresa.NomeLoja, "Não foi encontrado produtos neste departamento.", "Ok");
                    }
                });
            }).Start();
        }

        /// <summary>
        /// Routes a "see more" tap on a main layout bar by CodGrupov0. The three offer kinds use
        /// the bar's CodOfertaSecao, wholesale uses the bar's own IdDepartamento, a negative code
        /// picks a section by flag using the department stored in AppData, and any other code loads
        /// the bar's group. The routing runs on a new thread without being posted to the main
        /// thread.
        /// </summary>
        public void VejaMais_BarraMainPage_Clicked(ProdutoGridControl produtoGridControl)
        {
            new Thread(() =>
            {
                if (produtoGridControl.CodGrupov0 == (int) Constantes.TipoGrupo.OFERTAS)
                {
                    RecuperarTodasOfertas_Web(produtoGridControl.CodOfertaSecao);
                }
                else if (produtoGridControl.CodGrupov0 == (int) Constantes.TipoGrupo.OFERTAS_EXCLUSIVAS)
                {
                    RecuperarTodasOfertas_Web(produtoGridControl.CodOfertaSecao);
                }
                else if (produtoGridControl.CodGrupov0 == (int) Constantes.TipoGrupo.OFERTAS_CLUBE)
                {
                    RecuperarTodasOfertas_Web(produtoGridControl.CodOfertaSecao);
                }
                else if (produtoGridControl.CodGrupov0 == (int) Constantes.TipoGrupo.OFERTAS_ATACADO)
                {
                    RecuperarTodosProdutosOfertaDepartamento_Web(produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.ATACADO);
                }
                else if (produtoGridControl.CodGrupov0 < 0)
                {
                    if (produtoGridControl.SecaoIsAtacado)
                        RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.ATACADO);
                    
                    else if (produtoGridControl.SecaoIsClube)
                        RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.CLUBE);
                    
                    else if(produtoGridControl.SecaoIsExclusivo)
                        RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.EXCLUSIVAS);
                    
                    else if(produtoGridControl.SecaoIsOfertas)
                        RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.OFERTAS);
                }
                else
                {
                    // Plain group: the page is reset and the bar's name is stored as the listing
                    // title before the request.
                    pagina = 0;
                    AppData.produtoGridControl.NomegrupoAux = produtoGridControl.Nomegrupo;
                    RecuperarProdutosGrupo_Web(produtoGridControl.IdGrupo);
                }
            }).Start();
        }

        /// <summary>
        /// Second layout version of the "see more" routing. It checks connectivity first and posts
        /// the work to the main thread. Section flags are checked in the same order as the main
        /// layout, and a bar with no flag loads its group.
        /// </summary>
        public void VejaMais_BarraSecondLayout_Clicked(ProdutoGridControl produtoGridControl)
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (produtoGridControl.SecaoIsAtacado)
                        {
                            RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.ATACADO);
                        }

                        else if (produtoGridControl.SecaoIsClube)
                        {
                            RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.CLUBE);
                        }

                        else if (produtoGridControl.SecaoIsExclusivo)
                        {
                            RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.EXCLUSIVAS);
                        }

                        else if (produtoGridControl.SecaoIsOfertas)
                        {
                            RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.OFERTAS);
                        }

                        else
                        {
                            pagina = 0;
                            AppData.produtoGridControl.NomegrupoAux = produtoGridControl.Nomegrupo;
                            RecuperarProdutosGrupo_Web(produtoGridControl.IdGrupo);
                        }
                    });
                }).Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        #endregion
        
        /// <summary>
        /// Stores the listing parameter in AppData and switches the page from the main layout to
        /// the second layout. It hides search, the department list and the suggestions, and closes
        /// the product dialog.
        /// </summary>
        private void StartVejaMais(ProdutoGridControl produtoGridControl, bool isScrollToAsyncStartScreen)
        {
            //Armazena o parametro de pesquisa
            AppData.produtoGridControl = produtoGridControl;
            
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetHasNavigationBar(this, true);
            
            Pesquisa_Grid.IsVisible = false;
            // With no department selected, the more-categories grid follows IsPesquisaBanner, and
            // the flag is used once. Example: a banner listing sets it true, so the grid is hidden
            // and the flag becomes false, and the next listing shows the grid again. With a
            // department selected the grid is always hidden.
            if (Storage.CodigoDepartamento == 0)
            {
                MaisCategorias_LayoutViewSecond_Grid.IsVisible = !IsPesquisaBanner;
                IsPesquisaBanner = false;
            }
            else
            {
                MaisCategorias_LayoutViewSecond_Grid.IsVisible = false;
            }

            LayoutView_main.IsVisible = false;
            LayoutView_Second.IsVisible = true;
            Lista_Departamentos_View.IsVisible = false;
            ListaSugestoes_Pesquisa_Grid.IsVisible = false;
            ShowDialogProduto(false);
        }

        private void MaisCategorias_TapGestureRecognizer_OnTapped(object sender, System.EventArgs e)
        {
            // Toggles the department list on each tap.
            Lista_Departamentos_View.IsVisible = !Lista_Departamentos_View.IsVisible;
        }

        private void SubGrupo_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The as-cast gives null when the tapped item is not an EntidadeGrupo; OpenSubGrupo
            // answers null with an alert.
            OpenSubGrupo(e.Item as EntidadeGrupo);
        }

        /// <summary>
        /// Opens a subgroup on the main thread. It is offline-safe (alert only) and null-safe
        /// (alert only). AppData.produtoGridControl is created when missing, and its IdGrupo and
        /// NomegrupoAux are set before any request. Offer flags are checked in the order wholesale,
        /// club, exclusive, offer, using the department already stored in AppData. Otherwise the
        /// page is reset and the group is loaded.
        /// </summary>
        public void OpenSubGrupo(EntidadeGrupo grupo)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                    {
                        if (grupo != null)
                        {
                            if (AppData.produtoGridControl == null)
                                AppData.produtoGridControl = new ProdutoGridControl();

                            AppData.produtoGridControl.IdGrupo = grupo.CodGrupo;
                            AppData.produtoGridControl.NomegrupoAux = grupo.NomeGrupo;
                            
                            
                            if (grupo.IsOfertaAtacado)
                                RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.ATACADO);
                            
                            else if (grupo.IsOfertaClube)
                                RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.CLUBE);
                            
                            else if(grupo.IsOfertaExclusica)
                                RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.EXCLUSIVAS);
                            
                            else if(grupo.IsOferta)
                                RecuperarTodosProdutosOfertaDepartamento_Web(AppData.produtoGridControl.IdDepartamento, (int) Constantes.TipoOfertasSecaoDepartamento.OFERTAS);
                            
                            else
                            {
                                pagina = 0;
                                RecuperarProdutosGrupo_Web(grupo.CodGrupo);
                            }
                        }
                        else
                            DisplayAlert("Velviro", "Não foi possível fazer o CAST do grupo", "Ok");
                    }
                    else
                    {
                        DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
                    }
                });
            }).Start();
        }
        
        /// <summary>
        /// Loads more products when the scroll reaches near the bottom, in one of three modes. Each
        /// mode computes limite = height - height/1000 - viewport height and treats ScrollY &gt;=
        /// limite as the bottom. Example: alturaParcial 6000 and a viewport of 800 give 6000 - 6 -
        /// 800 = 5194. The second layout uses alturaParcial. The third layout uses the real content
        /// height when isScrolled is set, or otherwise alturaParcial for partial batches. The
        /// Favorites page never loads more.
        /// </summary>
        private void Paginacao_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (SecondLayout.IsVisible)
            {
                if (isScrolledParcial2)
                {
                    var scroll = (sender as ScrollView);
                    var limite = alturaParcial - (alturaParcial / 1000) - (scroll.Height);
                    bool isBottom = limite <= e.ScrollY;
                    // The visible progress dialog stops further loads while one is already
                    // showing.
                    if (isBottom && SecondLayout.IsVisible && !Progress_Dialog.IsVisible)
                    {
                        CarregarProximosProdutos_SegundaPagina();
                    }
                }
            }
            else if (TerceiraLayout.IsVisible)
            {
                if (isScrolled)
                {
                    var scroll = (sender as ScrollView);
                    var limite = scroll.ContentSize.Height - (scroll.ContentSize.Height / 1000) - (scroll.Height);
                    bool isBottom = limite <= e.ScrollY;
                    if (isBottom && base.Title != "Favoritos")
                    {
                        // isScrolled is cleared before the fetch is posted, so the scroll events
                        // that arrive until it runs do not start the same fetch again.
                        isScrolled = false;
                        new Thread(() =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                RecuperarProdutosGruposScroll_Web();
                            });
                        }).Start();
                    }
                }
                else if (isScrolledParcial)
                {
                    var scroll = (sender as ScrollView);
                    var limite = alturaParcial - (alturaParcial / 1000) - (scroll.Height);
                    bool isBottom = limite <= e.ScrollY;
                    if (isBottom && TerceiraLayout.IsVisible && base.Title != "Favoritos" && !Progress_Dialog.IsVisible)
                    {
                        // The dialog is requested before the counters change.
                        DialogProgressThread(true);
                        quantidadeExecutada += 1;
                        // The expected height grows by one batch of rows per execution. Example: a
                        // card of 250, a margin of 10, 30 products over 2 columns and a second
                        // execution give 260 * 15 * 2 = 7800.
                        alturaParcial = (AlturaCardProduto + AlturaMargemCard) * (quantidadeProdutosParaCarregar / ColumnCount) * quantidadeExecutada;
                        // Partial loading continues only while a full batch of
                        // quantidadeProdutosParaCarregarParcial still fits. Example: with
                        // quantidadeFinal 60 and 100 products, 90 <= 100 keeps it on and the
                        // window becomes 60 to 90. On the next pass 120 > 100 turns it off and the
                        // window becomes 90 to 100.
                        isScrolledParcial = quantidadeFinal + quantidadeProdutosParaCarregarParcial <= ProdutosView.Count;
                        quantidadeInicial = quantidadeFinal;
                        quantidadeFinal = isScrolledParcial ? quantidadeFinal + quantidadeProdutosParaCarregarParcial : ProdutosView.Count;
                        CarregarProximosProdutos_TerceiraPagina();
                    }
                }
            }
        }

        #region VARIAVEIS
        /// <summary>
        /// Enables the full-content scroll mode in the third layout; it is cleared before each
        /// fetch is posted.
        /// </summary>
        private bool isScrolled;
        /// <summary>
        /// Last result of carrousel.GetIsBanners, which also sets the carousel container's
        /// visibility.
        /// </summary>
        public bool IsBanners;
        /// <summary>
        /// Generation counter for the banner timer; only the timer holding the current value keeps
        /// running.
        /// </summary>
        private int IdTimerBanner;
        private Xamarin.Forms.ViewCell Departamento_viewCell;
        private Label NomeDepartamento = new Label();
        private bool IsMensagemCriticaMostradaHoje;
        private bool IsMostrarSugestao;
        private byte sair;
        private bool IsNavigation;
        private bool isPaginaFavorito;
        /// <summary>
        /// Number of products added per partial load in the third layout.
        /// </summary>
        private int quantidadeProdutosParaCarregarParcial = 30;
        /// <summary>
        /// Starts true so the first partial load in the third layout can run.
        /// </summary>
        private bool isScrolledParcial = true;
        /// <summary>
        /// Enables bottom detection for the second layout; when false, scrolling there loads
        /// nothing.
        /// </summary>
        private bool isScrolledParcial2;
        /// <summary>
        /// Count of partial loads done, used as the multiplier for alturaParcial.
        /// </summary>
        private int quantidadeExecutada;
        /// <summary>
        /// quantidadeInicial and quantidadeFinal bound the slice of ProdutosView taken by the
        /// latest partial load.
        /// </summary>
        private int quantidadeInicial;
        private int quantidadeFinal;
        /// <summary>
        /// Expected scroll height of the products loaded so far, compared against ScrollY in place
        /// of the real content height.
        /// </summary>
        private double alturaParcial;
        /// <summary>
        /// Its Count is the upper bound for quantidadeFinal.
        /// </summary>
        private Grid.IGridList<View> ProdutosView;
        private List<CategoriaGridViewModels> ListaProdutos;
        private const int Minimo_PorcentagemDescontoOferta = 4;
        private Grid GridCliked;

        private bool controlaListaSugestoes;
        List<EntidadePesquisa> palavrasMaisPesquisadas = null;
        private bool IsPageOfertasToHome;
        private bool IsRecuperCarrinhoAtivado;
        private int IdCarrinhoTemporario;
        private int idGrupo;
        #endregion
        
    }
}
