/*
 * Builds the product home page: it lays out the page for the device, loads the home sections or
 * the chosen department once a connection exists, and renders each product as a card with its
 * price, discount bar and limit label. The constructor wires the taps and then calls StartHome,
 * which runs SetLayoutStart, AwakeLoadHome and Load in turn. Most work that starts on a new thread
 * is posted straight back to the main thread, so views are only touched there. The card builder
 * writes IsOfertaEspecial onto the product while building, and the price block reads that flag
 * afterwards. The toolbar, cart, favourites and back-navigation handlers share visibility flags on
 * layouts defined in the page's XAML.
 */
using Mercado.ViewModels;
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Mercado.Models;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;

namespace Mercado
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Builds the square club badge shown on a card. It is added to the same Grid cell as the
        /// product photo, so the End alignment and the -20 bottom margin place it over the photo's
        /// lower right corner. The source uses the "app" variant, while the product dialog uses
        /// "site".
        /// </summary>
        Xamarin.Forms.Image GetImageClube()
        {
            var img = new Xamarin.Forms.Image
            {
                HeightRequest = ImagemDialogo.TamanhoImageClube,
                WidthRequest = ImagemDialogo.TamanhoImageClube,
                MinimumHeightRequest = ImagemDialogo.TamanhoImageClube,
                MinimumWidthRequest = ImagemDialogo.TamanhoImageClube,
                Aspect = Aspect.Fill,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 15, -20)
            };

            img.Source = ImagemDialogo.GetUriImageSourceClube("app");

            return img;
        }

        /// <summary>
        /// Returns the discount as a whole percentage of the reference price. For example, an offer
        /// of 9.95 against 12.00 gives 995 / 12 = 82.916…, and 100 minus that is 17.08, which
        /// rounds to 17. A zero in either price returns 0, which also avoids dividing by zero.
        /// Decimal Math.Round rounds halves to even, so 17.5 becomes 18 and 16.5 becomes 16.
        /// </summary>
        decimal GetPorcegemDesconto(decimal precoOferta, decimal precoAntigo)
        {
            if (precoOferta == 0 || precoAntigo == 0)
                return 0;

            return Math.Round(100 - ((precoOferta * 100) / precoAntigo));
        }

        /// <summary>
        /// Builds the coloured bar at the top of a card. It also sets prod.IsOfertaEspecial, which
        /// CreateAndSetProdutoInControl reads afterwards to decide whether the crossed-out price is
        /// shown. The branches are checked in a fixed order: wholesale, then exclusive, then
        /// special offer, and only after those the plain percentage.
        /// </summary>
        Grid GetBarraPorcentagemDesconto(decimal porcentagemDesconto, Models.Produto prod)
        {
            var descontoView = new Grid { BackgroundColor = Stylesheet.ColorDescontoPorcento, Margin = new Thickness(-1) };
            var descontoLabel = new Label
            {
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                Margin = new Thickness(1, 3),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // A discount at or below the configured minimum counts as a special offer, so the bar
            // reads "Oferta especial" instead of a small percentage.
            prod.IsOfertaEspecial = IsMostrarBarraOfertaEspecial(porcentagemDesconto);

            if (prod.IsAtacado == true)
            {
                descontoLabel.Text = $"Desconto a partir de {prod.QuantidadeAtacadoFormatada}";
                descontoView.BackgroundColor = Color.FromHex("#6000a7");
                // Wholesale products never keep the special-offer flag, whatever the percentage.
                // This keeps the price block visible for them.
                prod.IsOfertaEspecial = false;
            }
            else if (prod.IsExclusivo)
            {
                descontoLabel.Text = $"Oferta Exclusiva Online";
            }
            else if (prod.IsOfertaEspecial)
            {
                descontoLabel.Text = $"Oferta especial";
            }
            else
            {
                descontoLabel.Text = $"{porcentagemDesconto.ToString()}% de desconto";
            }
            descontoView.Children.Add(descontoLabel);
            return descontoView;
        }

        /// <summary>
        /// Returns true for any percentage less than or equal to Minimo_PorcentagemDescontoOferta,
        /// including 0 and negative values.
        /// </summary>
        private bool IsMostrarBarraOfertaEspecial(decimal porcentagemDesconto)
        {
            return porcentagemDesconto <= Minimo_PorcentagemDescontoOferta ? true : false;
        }

        readonly MainCarrousel carrousel = new MainCarrousel();
        List<Grid> TodosProdutosGridItem = new List<Grid>();
        List<Models.Produto> TodosProduto = new List<Models.Produto>();
        /// <summary>
        /// Fixed HeightRequest of every product card built by CreateAndSetProdutoInControl.
        /// </summary>
        readonly int AlturaCardProduto = 225;
        readonly int AlturaMargemCard = 7;

        /// <summary>
        /// Number of card columns. SetStartValues resets it on each Load according to the device
        /// idiom.
        /// </summary>
        int ColumnCount = 3;

        /// <summary>
        /// Shared client that GetHomeServer uses to build the request URL and start the download.
        /// </summary>
        BaseServer http = new BaseServer();
        readonly int quantidadeProdutosParaCarregar = 24;
        int quantidadeProdutosParaCarregarAux = 24;

        /// <summary>
        /// Builds the per-customer limit label; for example, a quantity of 3 with unit "kg" reads
        /// "LIMITE DE 3KG". The unit string must not be null because ToUpper is called on it.
        /// </summary>
        Label GetQuantidadePorClienteGrid(int quantidade, string unidade)
        {
            var lb = new Label
            {
                Text = $"LIMITE DE {quantidade}{unidade.ToUpper()}",
                FontSize = 10,
                TextColor = Color.Black,
                Margin = new Thickness(2, 0, 2, 0),
                BackgroundColor = Stylesheet.ColorQuantidadeCliente,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            return lb; ;
        }

        /// <summary>
        /// Builds one product card as a vertical stack. Its children are added in this order: the
        /// discount bar (when there is one), the photo grid, the name, the price row, and the
        /// quantity bar. The limit label is appended after the quantity bar once that bar exists.
        /// The photo loads asynchronously, so the card is returned before the image arrives.
        /// </summary>
        StackLayout CreateAndSetProdutoInControl(Models.Produto produto)
        {
            var produtoGrid = new Grid();
            var Main_StackLayout = new StackLayout
            {
                HeightRequest = AlturaCardProduto,
                Margin = 1,
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            
            var FotoProduto_GridImage = new Xamarin.Forms.Image
            {
                HeightRequest = 88,
                WidthRequest = 88,
                Margin = new Thickness(0, 3, 0, 0)
            };

            LoadImageAsync(FotoProduto_GridImage, produto.UrlFoto);

            produtoGrid.Children.Add(FotoProduto_GridImage);

            var Nome_GridLabel = new Label
            {
                Text = produto.NomeProduto,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 11,
                TextColor = Color.Black,
                Margin = new Thickness(3, 0, 3, 0),
                MinimumHeightRequest = 65
            };

            var Main_StackLayout_InteligenteLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // The old-price block starts hidden. The offer branch below and the stock branch
            // further down are the only places that can show it.
            var PrecoInteligente_StackLayout = new Grid { IsVisible = false };

            // A discount bar is built only when an old price string exists and the product is an
            // offer or a club item.
            if (!string.IsNullOrEmpty(produto.PrecoAntigo))
            {
                if (produto.IsOferta || produto.IsClube)
                {
                    decimal PorcentagemOferta = 0;
                    var _precoAntigo = produto.GetPrecoAntigo();

                    if (produto.IsAtacado)
                    {
                        // Wholesale items measure the discount of the wholesale price against the
                        // old price.
                        PorcentagemOferta = GetPorcegemDesconto(produto.PrecoAtacado, _precoAntigo);

                    }
                    else
                    {
                        if (produto.IsClube && produto.PrecoClube > 0)
                        {
                            // When the company club is active, the badge is overlaid on the photo
                            // and the discount compares the club price with the regular price, not
                            // with the old price. Otherwise the regular price is compared with the
                            // old price.
                            if (Storage.IsClubeDaEmpresaAtivo)
                            {
                                produtoGrid.Children.Add(GetImageClube());
                                PorcentagemOferta = GetPorcegemDesconto(produto.PrecoClube, produto.Preco);
                            }
                            else
                            {
                                PorcentagemOferta = GetPorcegemDesconto(produto.Preco, _precoAntigo);
                            }
                        }
                        else
                        {
                            PorcentagemOferta = GetPorcegemDesconto(produto.Preco, _precoAntigo);
                        }
                    }

                    Main_StackLayout.Children.Add(GetBarraPorcentagemDesconto(PorcentagemOferta, produto));

                    // Read after GetBarraPorcentagemDesconto has set IsOfertaEspecial, so special
                    // offers hide the struck-through old price.
                    PrecoInteligente_StackLayout.IsVisible = !produto.IsOfertaEspecial;
                }
            }

            var PrecoAntigo_Label = new Label
            {
                Text = produto.PrecoAntigo,             
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic,
                FontSize = 10,
                TextColor = Color.Gray,
            };

            // A one-pixel grey line layered over the old-price label in the same Grid cell, which
            // draws the strike-through. It shows only for offers.
            var PrecoAntigo_BarraView = new Label
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Gray,
                IsVisible = produto.IsOferta
            };

            PrecoInteligente_StackLayout.Children.Add(PrecoAntigo_BarraView);
            PrecoInteligente_StackLayout.Children.Add(PrecoAntigo_Label);

            var Preco_Label = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 11
            };
            
            // The stock branch overrides the old-price block set above. Wholesale and club items
            // reuse that block to show the regular price, without the strike, unless they are
            // special offers. Out-of-stock items hide the block and show "SEM ESTOQUE" instead of
            // a price.
            if (produto.Estoque > 0)
            {
                if (produto.IsAtacado)
                {
                    if (!produto.IsOfertaEspecial)
                    {
                        PrecoInteligente_StackLayout.IsVisible = true;
                        // For wholesale, the regular price goes in red in the small slot and the
                        // wholesale price in the main label. "N" formats with the current
                        // culture's number separators.
                        PrecoAntigo_Label.Text = "R$ "+produto.Preco.ToString("N");
                        PrecoAntigo_Label.TextColor = Color.Red;
                    }

                    PrecoAntigo_BarraView.IsVisible = false;
                    Preco_Label.Text = "R$ "+ produto.PrecoAtacado.ToString("N");
                    Preco_Label.TextColor = Color.FromHex("#6000a7");
                }
                else if (produto.IsClube)
                {
                    if (!produto.IsOfertaEspecial)
                    {
                        PrecoInteligente_StackLayout.IsVisible = true;
                        // For club items, the regular price sits in black in the small slot and
                        // the club price is shown in red as the main price.
                        PrecoAntigo_Label.Text = "R$ " + produto.Preco.ToString("N");
                        PrecoAntigo_Label.TextColor = Color.Black;
                    }

                    PrecoAntigo_BarraView.IsVisible = false;
                    Preco_Label.Text = "R$ " + produto.PrecoClube.ToString("N");
                    Preco_Label.TextColor = Color.Red;

                }
                else
                {
                    Preco_Label.Text = "R$ "+ produto.Preco.ToString("N");
                    Preco_Label.TextColor = Stylesheet.PrecoLabelColor;
                }
            }
            else
            {
                Preco_Label.Text = "SEM ESTOQUE";
                Preco_Label.TextColor = Stylesheet.ProdSemEstoqueLabelColor;
                PrecoInteligente_StackLayout.IsVisible = false;
            }
        
            Main_StackLayout_InteligenteLayout.Children.Add(PrecoInteligente_StackLayout);
            Main_StackLayout_InteligenteLayout.Children.Add(Preco_Label);

            Main_StackLayout.Children.Add(produtoGrid);
            Main_StackLayout.Children.Add(Nome_GridLabel);
            Main_StackLayout.Children.Add(Main_StackLayout_InteligenteLayout);

            if (produto.QuantPorCliente > 0)
            {
                // One flag per card, and the children count before the quantity bar is added below.
                bool IsRunning = true;
                int filhosAntesDaBarra = Main_StackLayout.Children.Count;
                new Thread(() => 
                {                   

                    while (IsRunning)
                    {
                        if (IsRunning)                       
                            LoadingController();
                        
                        Thread.Sleep(1000);
                    }
                }){IsBackground = true}.Start();
                
                // Runs on the background thread every second until the limit label is added. The
                // UI callback only appends it once the quantity bar is in the card, and the loop
                // then stops.
                void LoadingController()
                {
                    Device.BeginInvokeOnMainThread(()=>
                    {
                        if (Main_StackLayout.Children.Count > filhosAntesDaBarra)
                        {
                            Main_StackLayout.Children.Add(GetQuantidadePorClienteGrid(produto.QuantPorCliente,
                                produto.UnidadeRelativoAoPreco));
                            IsRunning = false;
                        }
                    });
                   
                }
            }

            // Bottom bar showing the quantity already chosen. It is hidden while Qtd is 0 or less.
            var layout = new StackLayout
            {
                BackgroundColor = Stylesheet.DefaultBackgroundColor,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, -2)
            };

            var UnidadeMedida_Label = new Label
            {
                Text = produto.QtdFormated,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 11,
                TextColor = Color.White,
                Margin = new Thickness(2, 1, 2, 2),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold
            };

            // A hidden label that carries the product id inside the card's visual tree.
            var id = new Label
            {
                Text = produto.Id.ToString(),
                IsVisible = false
            };

            layout.Children.Add(UnidadeMedida_Label);
            layout.Children.Add(id);

            Main_StackLayout.Children.Add(layout);
            // Adding this layout raises the child count past filhosAntesDaBarra. That is the
            // signal the background loop waits for before it appends the limit label.
            layout.IsVisible = produto.Qtd > 0;
          
            return Main_StackLayout;
        }

        private Models.Produto produto { get; set; }
        private Produto_ViewModel produtoViewModel { get; set; }

        /// <summary>
        /// Only products with a positive quantity are added. Its total is recalculated before it
        /// is handed to the cart; the dialog's product (this.produto) is left as it is.
        /// </summary>
        void ManagerProdutoAddSalve(Grid itemGrid, Models.Produto produto)
        {
            if (produto.Qtd > 0)
            {
                // The grid's background is reset to the container's colour before the product goes
                // to the cart.
                itemGrid.BackgroundColor = ItemGridContainer.BackgroundColor;
                produto.CalculaPrecoTotal();
                ManagerCarrinho.AddProdutoCarrinho(produto);
            }
        }

        public MainPage()
        {
            InitializeComponent();
            // Stores this instance in main before any handler or load step runs.
            main = this;
            // The taps of the dialog icons, the search back arrow and the carousel arrows are
            // added once here; Load() runs again on every reload of the home.
            SetEventLabels();
            SetEventButtonsCarrousel();
            StartHome();
        }

        /// <summary>
        /// Called from the constructor and again from the retry button. It restyles the layout,
        /// loads the home when online, and looks up branches unless Storage.IsApresentacao is set.
        /// </summary>
        public void StartHome()
        {
            SetLayoutStart();
            AwakeLoadHome();

            if (!Storage.IsApresentacao)
                IsEmpresaTemFiliaisAsync_Web();
        }

        /// <summary>
        /// Without a connection, the navigation bar is hidden and only the offline grid with its
        /// retry button is shown. Nothing is loaded.
        /// </summary>
        void AwakeLoadHome()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                Load();
                return;
            }

            NavigationPage.SetHasNavigationBar(this, false);
            SemInternet_ContainerGrid.IsVisible = true;
        }

        /// <summary>
        /// Resets the page to its first view, scrolled to the top, with the column count
        /// recomputed. The new threads only post their work back to the main thread, so both loads
        /// run there after Load returns. A department code of 0 means the home products. Any other
        /// code opens that department through the side menu, but only if the menu already exists.
        /// </summary>
        void Load()
        {
            LayoutView_main.IsVisible = true;
            LayoutView_Second.IsVisible = false;
            mainScroll.ScrollToAsync(0, 0, false);
            NavigationPage.SetHasNavigationBar(this, true);
            SetStartValues();
            ProdutoGridControlModelView.Start();
            IsNavigation = false;

            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Storage.CodigoDepartamento == 0)
                    {
                        RecuperarProdutosHomeAsync();
                    }
                    else if (CategoriasMasterDetailPageMaster.menuLateral != null)
                    {
                        paginacao_ScrollView.Margin = new Thickness(0, -6, 0, 0);
                        AppData.StartMain();
                        produtoViewModel = AppData.produtoViewModel;
                        CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(Storage.CodigoDepartamento, StorageEmpresa.NomeLoja);
                    }
                });
            }).Start();

            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    RecuperarBanners_Web();
                });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sets the dialog's club image using the "site" variant of the club image source.
        /// </summary>
        void CarregarImageClubeParaDialogoProduto()
        {
            Foto_Clube_Image.Source = ImagemDialogo.GetUriImageSourceClube("site");
        }

        /// <summary>
        /// With a connection, the offline grid is hidden and the whole start sequence is re-run,
        /// and then the cart is reloaded. Without one, only the alert is shown.
        /// </summary>
        void TentarNovamente_Button_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SemInternet_ContainerGrid.IsVisible = false;
                        DialogProgress(true);
                        StartHome();
                        LoadCarrinhoCompras();
                    });
                }).Start();
                return;
            }

            DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        /// <summary>
        /// Resets the local cart managers first. The server cart is fetched only when a cart id
        /// greater than 0 is stored.
        /// </summary>
        void LoadCarrinhoCompras()
        {
            ManagerCarrinho.StartProdutosAddsCarrinho();
            ManagerControlsCarrinho.Start();

            if (StoragePedido.IdCarrinho > 0)
                RecuperarProdutosCarrinho_Web();
        }

        /// <summary>
        /// Closes the topmost open layer, one per tap: the department list, then the third layout
        /// (which returns to the second), then search or the second view. Nothing is closed while
        /// offline, but the department banner is hidden in every case.
        /// </summary>
        void BackSecondLayout_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                UptadeDataOnBackPage();

                if (Lista_Departamentos_View.IsVisible)
                {
                    Lista_Departamentos_View.IsVisible = false;
                }
                else if (TerceiraLayout.IsVisible)
                {
                    TerceiraLayout.IsVisible = false;
                    SecondLayout.IsVisible = true;
                }
                else if (LayoutView_Second.IsVisible)
                {
                    if (Pesquisa_Grid.IsVisible)
                        HideSearchControl();
                    else
                        BackButton_Pesquisa_OnClicked();
                }
            }

            GerenciarVisibilidadeBanner2(false);
        }

        /// <summary>
        /// Shows or hides the progress overlay and spinner directly, so it must be called on the
        /// main thread.
        /// </summary>
        public void DialogProgress(bool status)
        {
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }

        /// <summary>
        /// Same effect as DialogProgress, but the change is posted to the main thread, so it can be
        /// called from a background thread.
        /// </summary>
        public void DialogProgressThread(bool status)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Progress_Dialog.IsVisible = status;
                Load_ActivityIndicator.IsRunning = status;
            });
        }

        /// <summary>
        /// Requests the home sections for the current company. The download is started and
        /// GetHomeServer_DownloadStringCompleted is attached to the same client. An exception while
        /// building or starting the request hides the progress overlay and shows an alert.
        /// </summary>
        public void GetHomeServer()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            var url = http.GetUrl("Produtos.svc/getHome?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString());
                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += GetHomeServer_DownloadStringCompleted;
                        }
                        catch (Exception)
                        {
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível recuperar a home.", "Ok");
                        }
                    });
                }).Start();
                return;
            }

            DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }

        /// <summary>
        /// e.Result throws when the download failed, and the catch turns that into the same alert
        /// as a null parse. The sections are read from the "result" member of the JSON. In every
        /// outcome the progress overlay is hidden and the extra-categories grid is closed.
        /// </summary>
        void GetHomeServer_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var secoes = JsonManager.DeserializeObject<List<EntidadeSecaoProdutos>>(e.Result, "result") as List<EntidadeSecaoProdutos>;

                        if (secoes != null)
                        {
                            // AppData is reinitialised before the sections are loaded, then the
                            // cards and the "see more" bars are built. The view model is taken
                            // from AppData only after that.
                            AppData.StartMain();
                            AppData.Load_CategoriaGridViewModels_Main(secoes);
                            LoadProdutos(MainLayout, AppData.lista_CategoriaGrid_Main, true);
                            CriaEventos_BarrasVejaMais_MainPage();
                            Title = "Produtos";
                            produtoViewModel = AppData.produtoViewModel;
                            UptadeDataOnBackPage();
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível carregar a HOME.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar a HOME.", "Ok");
                    }

                    DialogProgress(false);
                    MaisCategorias_LayoutViewSecond_Grid.IsVisible = false;
                });
            }).Start();
        }

        /// <summary>
        /// Fills the display fields of each cart line in place. Type 1 shows units, so 2 becomes "2
        /// Un". Type 2 multiplies by 1000 and appends "g", so 0.35 becomes "350g". Any other type
        /// leaves Qtd as it was. Total is the quantity times the price, formatted as currency in
        /// the current culture.
        /// </summary>
        void TrataDadosProdutosCarrinho(List<EntidadeProdutoCarrinho> produtos)
        {
            foreach (var item in produtos)
            {
                if (item.TipoUnidade == 1)
                    item.Qtd = string.Format("{0:0.##} Un", item.Quantidade);
                else if (item.TipoUnidade == 2)
                    item.Qtd = string.Format("{0:0.##}g", item.Quantidade * 1000);

                item.Total = (item.Quantidade * item.PrecoProduto).ToString("C");
            }
        }

        /// <summary>
        /// Inserts a "Login" item at the front of the secondary toolbar, but only when none exists
        /// yet, so repeated calls add it once.
        /// </summary>
        public void CreateLoginToolbarItem()
        {
            if (IsLoginCriado())
            {
                var loginItem = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Text = "Login"
                };

                loginItem.Clicked += LoginEntrarToolbarItem_Clicked;
                ToolbarItems.Insert(0, loginItem);
            }
        }

        /// <summary>
        /// Removes the first toolbar item whose text is "Login", and only when one exists.
        /// </summary>
        public void RemoveLoginToolbarItem()
        {
            if (!IsLoginCriado())
            {
                for (int i = 0; i < ToolbarItems.Count; i++)
                {
                    if (ToolbarItems[i].Text == "Login")
                    {
                        ToolbarItems.Remove(ToolbarItems[i]);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when no toolbar item has the text "Login", and false as soon as one is
        /// found.
        /// </summary>
        bool IsLoginCriado()
        {
            foreach (var item in ToolbarItems)
            {
                if (item.Text == "Login")
                    return false;
            }

            return true;
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        void Filiais_TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            if (CategoriasMasterDetailPageMaster.menuLateral != null)
            {
                CategoriasMasterDetailPageMaster.menuLateral.AbrirPaginaFiliais();
                return;
            }

            DisplayAlert("Atenção", "Não foi possível abrir a lista de filiais", "Ok");
        }

        /// <summary>
        /// Picks the column count for the device. Desktop gets 6, except on Android, which gets 3.
        /// Tablets get 3 with a taller carousel, 230, or 270 on iOS. Watch gets 1, and phone and TV
        /// get 3. Any other idiom keeps the previous value.
        /// </summary>
        void SetStartValues()
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Desktop:
                    ColumnCount = 6;
                    if (Device.RuntimePlatform == Device.Android)
                        ColumnCount = 3;
                    break;
                case TargetIdiom.Tablet:
                    ColumnCount = 3;
                    Caroussel_Container.HeightRequest = 230;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ColumnCount = 3;
                        Caroussel_Container.HeightRequest = 270;
                    }
                    break;
                case TargetIdiom.Phone:
                    ColumnCount = 3;
                    break;
                case TargetIdiom.TV:
                    ColumnCount = 3;
                    break;
                case TargetIdiom.Watch:
                    ColumnCount = 1;
                    break;
            }
        }

        /// <summary>
        /// Posted to the main thread from a background thread. On UWP it also hides the navigation
        /// bar and back button and enlarges and centres the carousel. On all platforms it sizes the
        /// dialog images and applies the stylesheet colours.
        /// </summary>
        void SetLayoutStart()
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        NavigationPage.SetHasNavigationBar(this, false);
                        NavigationPage.SetHasBackButton(this, false);
                        Caroussel_Container.HeightRequest = 350;
                        Caroussel_Container.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        Caroussel_Container.Margin = new Thickness(0);
                    }

                    ImagemDialogo.AtualizarTamanhoImagem(FotoProduto_Dialog_image, Foto_Clube_Image);
                    BackgroundColor = Stylesheet.BackgroundColor;
                    TentarNovamente_Button.BackgroundColor = Stylesheet.DefaultBackgroundColor;
                    Load_ActivityIndicator.Color = Stylesheet.DefaultBackgroundColor;
                });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Acts only inside a department. Showing requires the banners flag, while hiding is
        /// unconditional. On the home (code 0) the carousel is left untouched.
        /// </summary>
        void GerenciarVisibilidadeBanner2(bool ativarBanner = false)
        {
            if (Storage.CodigoDepartamento > 0)
            {
                if (ativarBanner)
                {
                    if (IsBanners)
                        Caroussel_Container.IsVisible = true;
                }
                else
                {
                    Caroussel_Container.IsVisible = false;
                }
            }
        }

        void PesquisarButton_ToolbarItem_Clicked(object sender, EventArgs e)
        {
            ManagerPaginaPesquisa(true);
        }

        /// <summary>
        /// The cart opens only when online and holding at least one product. IsNavigation is set
        /// before the side menu shows it.
        /// </summary>
        async void CarrinhoButton_ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (ManagerCarrinho.GetCountProduto_Carrinho() > 0)
                {
                    IsNavigation = true;
                    CategoriasMasterDetailPageMaster.menuLateral.ShowCarrinho();
                }
                else
                {
                    await DisplayAlert("Atenção", "Não há produtos no carrinho de compras.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        void Favorito_ToolbarItem_Clicked(object sender, EventArgs e)
        {
            AbreMeusFavoritos();
        }

        /// <summary>
        /// With no user id stored, the side menu's user flow is opened, or an alert is shown if
        /// there is no menu. Otherwise favourites mode is set, the suggestion and category overlays
        /// are closed, and the favourites are fetched.
        /// </summary>
        void AbreMeusFavoritos()
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        if (StorageUsuario.UserID == "")
                        {
                            if (CategoriasMasterDetailPageMaster.menuLateral != null)
                            {
                                CategoriasMasterDetailPageMaster.menuLateral.GerenciaUsuarioToSendPage();
                                return;
                            }

                            DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar o recurso solicitado.", "ok");
                            return;
                        }

                        isPaginaFavorito = true;
                        ListaSugestoes_Pesquisa_Grid.IsVisible = false;
                        MaisCategorias_LayoutViewSecond_Grid.IsVisible = false;
                        RecuperaFavoritos_Server();
                        return;
                    }

                    DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
                });
            }).Start();
        }
    }
}
