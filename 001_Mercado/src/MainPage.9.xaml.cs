/*
 * Builds the app's home page: a slide carousel and two product sections, plus the taps that open
 * product, department, search and "see more" pages. Each time the page appears, OnAppearing
 * creates new sections and loads slides and product lists with CarregaCarrossel and
 * CarregaProdutoPagina when AppData lacks them. Otherwise it builds ProdutoGridControl arrays from
 * the cached lists in AppData. After building, it sets each list's Products to null, so the cached
 * products are used only once. Navigation goes through EnviarParaPaginaClicada, which checks
 * connectivity first and sets FoiPressionado while a push is awaited.
 */
using System;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        //Elas são utilizadas para percorrer os itens das seções assim que a página é aberta
        public ProdutoGridControl[] AllSeletedLine;
        /// <summary>
        /// GridProduto reads AllNewLine when the tap came from the second line and AllSeletedLine
        /// when it came from the first. Each array needs at least two entries.
        /// </summary>
        public ProdutoGridControl[] AllNewLine;
        //Página que será aberta ao clicar em algum produto
        private ProdutoContentPage TelaProdutoPage;
        //Página que será aberta ao clicar no departamento
        private ProdutoGridPage GridProdutoPage;
        //Página que será aberta ao clicar na sessão "Veja Mais" ou no ícone de busca
        private PesquisaPage PesquisaPage;
        //Seção de produtos
        public Section SelectedLineSection; //Seleção da semana
        public Section NewLineSection;      //Produtos em alta
        /// <summary>
        /// Set to true just before a navigation push is awaited and back to false after it, here
        /// and in the carousel handler.
        /// </summary>
        public bool FoiPressionado;         //Utilizado para bugiganga de navigation asyn await :(
        public MainPage()
        {
            // The navigation bar is hidden before the XAML is loaded.
            NavigationPage.SetHasNavigationBar(this, false);

            //Pagina com os itens inseridos no Main Page.xaml
            InitializeComponent();
        }

        #region Manipulação da página principal
        //Após a página ser criada ele executa essa funcao
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            //Inicializa as seções de produtos
            this.SelectedLineSection = new Section();
            // New section objects are made on every appearance, so sections from an earlier visit
            // are never reused.
            this.NewLineSection = new Section();

            //Comando para verificar se há conexão com a internet mais limpo
            if (CrossConnectivity.Current.IsConnected)
            {
                //Se já tiver produtos carregados ele não carrega novamente
                //Caso contrário eles são carregados. Isso é para diminuir gastos de memória 
                if (AppData.Slides == null)
                {
                    // When loading the carousel fails, the page stops here with uneven rows set.
                    // No product list is loaded and the list view is left as it was.
                    if (await CarregaCarrossel() == false)
                    {
                        this.ListItems.HasUnevenRows = true;
                        return;
                    }
                }

                // Both lists are checked together: when either one or its products is missing, both
                // are reloaded through CarregaProdutoPagina instead of being built from AppData.
                if (AppData.produtoSelecao == null || AppData.produtoNovidade == null
                    || AppData.produtoSelecao.Products == null || AppData.produtoNovidade.Products == null)
                {
                    // After a reload here, the selected-line section is not filled by this method;
                    // only the new-line block below can still build from AppData.
                    if (await CarregaProdutoPagina() == false)
                    {
                        this.ListItems.HasUnevenRows = true;
                        return;
                    }
                }
                else
                {
                   
                    // LengthProdutos sets the count, and Products must hold at least that many
                    // items. For example, a length of 4 builds controls from Products[0] to
                    // Products[3].
                    var max = AppData.produtoSelecao.LengthProdutos;
                    ProdutoGridControl[] produtos = new ProdutoGridControl[max];
                    for (int i = 0; i < max; i++)
                    {
                        // Each control gets the product name and id, then its image by NomeImagem,
                        // then the whole product through Change.
                        produtos[i] = 
                            new ProdutoGridControl(AppData.produtoSelecao.Products[i].NomeProduto, 
                            Stylesheet.DefaultBackgroundColor, PageAba.MainPage, false, false, false)
                            { IdProduto = AppData.produtoSelecao.Products[i].IdProduto };
                        produtos[i].CarregaImagem(AppData.produtoSelecao.Products[i].NomeImagem, PageAba.MainPage);
                        produtos[i].Change(AppData.produtoSelecao.Products[i]);
                    }
                    this.SelectedLineSection.Produtos = produtos;

                    // Products is cleared once the controls are built, so the next appearance
                    // finds produtoSelecao non-null with no products and reloads both lists.
                    AppData.produtoSelecao.Products = null;
                }

                // This check runs whichever branch ran above, so the new-line section is filled
                // whenever its products are still cached.
                if (AppData.produtoNovidade != null && AppData.produtoNovidade.Products != null)
                {
                    var max = AppData.produtoNovidade.LengthProdutos;
                    ProdutoGridControl[] produtos = new ProdutoGridControl[max];
                    for (int i = 0; i < max; i++)
                    {
                        produtos[i] = new ProdutoGridControl(AppData.produtoNovidade.Products[i].NomeProduto, 
                            Stylesheet.DefaultBackgroundColor, PageAba.MainPage, false, false, false)
                        {
                            IdProduto = AppData.produtoNovidade.Products[i].IdProduto,                             
                        };
                        produtos[i].CarregaImagem(AppData.produtoNovidade.Products[i].NomeImagem, PageAba.MainPage);
                        produtos[i].Change(AppData.produtoNovidade.Products[i]);
                    }
                    this.NewLineSection.Produtos = produtos;

                    AppData.produtoNovidade.Products = null;
                }
                // When online, the headers come from the stylesheet. The new-line section is bound
                // first, so it is shown above the selected-line section.
                this.MainPageCarousel.ItemsSource = AppData.Slides;
                this.NewLineSection.Header = AppData.stylesheet.NewLineTitle;
                this.SelectedLineSection.Header = AppData.stylesheet.SelectedLineTitle;
                this.ListItems.ItemsSource = new Section[] { this.NewLineSection, this.SelectedLineSection };
            }
            else
            {
                // Offline, nothing is loaded. The selected line is built only when both cached
                // lists exist, and Products itself is not checked.
                if (AppData.produtoSelecao != null && AppData.produtoNovidade != null)
                {
                    var max = AppData.produtoSelecao.LengthProdutos;
                    ProdutoGridControl[] produtos = new ProdutoGridControl[max];
                    for (int i = 0; i < max; i++)
                    {
                        produtos[i] = 
                            new ProdutoGridControl(AppData.produtoSelecao.Products[i].NomeProduto, 
                            Stylesheet.DefaultBackgroundColor, PageAba.MainPage, false, false, false)
                        {
                            IdProduto = AppData.produtoSelecao.Products[i].IdProduto
                        };
                        produtos[i].CarregaImagem(AppData.produtoSelecao.Products[i].NomeImagem, PageAba.MainPage);
                        produtos[i].Change(AppData.produtoSelecao.Products[i]);
                    }
                    this.SelectedLineSection.Produtos = produtos;

                    AppData.produtoSelecao.Products = null;
                }
                // The new-line list is built whenever it exists, even when the selected-line list
                // is missing.
                if (AppData.produtoNovidade != null)
                {                    
                    var max = AppData.produtoNovidade.LengthProdutos;
                    ProdutoGridControl[] produtos = new ProdutoGridControl[max];
                    for (int i = 0; i < max; i++)
                    {
                        produtos[i] = 
                            new ProdutoGridControl(AppData.produtoNovidade.Products[i].NomeProduto, 
                            Stylesheet.DefaultBackgroundColor, PageAba.MainPage, false, false, false)
                        {
                            IdProduto = AppData.produtoNovidade.Products[i].IdProduto
                        };
                        produtos[i].CarregaImagem(AppData.produtoNovidade.Products[i].NomeImagem, PageAba.MainPage);
                        produtos[i].Change(AppData.produtoNovidade.Products[i]);
                    }
                    this.NewLineSection.Produtos = produtos;
                    AppData.produtoNovidade.Products = null;
                }
                this.MainPageCarousel.ItemsSource = AppData.Slides;
                // Offline, the headers are fixed Portuguese texts instead of the stylesheet
                // titles.
                this.NewLineSection.Header = "Produtos em alta";
                this.SelectedLineSection.Header = "Seleção da semana";
                this.ListItems.ItemsSource = new Section[] { this.NewLineSection, this.SelectedLineSection };

                // The fields are cleared once the list view holds its own array. Until the next
                // appearance recreates them, code that reads these fields sees null.
                this.NewLineSection = null;
                this.SelectedLineSection = null;
                // The greeting uses the first slide's client name, so Slides needs at least one
                // entry; only null is checked.
                if (AppData.Slides != null)                
                     this.NomeCliente.Text = "Olá, " + AppData.Slides[0].NomeCliente;
                  
            }
        }
        #endregion
        #region Manipulações
        //Método para que o número da solicitação fica com uma cor diferente da palavra "Solicitação"
        private string NumeroSolicitacao(string numero)
        {
            // Adds a leading space, so "42" becomes " 42".
            return " " + numero;
        }

        //Evento relacionado a alteração do status de uma solicitação.
        private void AtualizaSolicitacao()
        {
            // Three texts are possible. An open request gives the number only. Equal item counts
            // give "foi concluida". Otherwise progress is shown; for example, number 42 with 2 of
            // 5 items gives " 42. 2 de 5 finalizado(s)".
            if (AppData.SolicitacaoAberta != null)
            {
                //Aviso ao cliente o status de uma solicitação aberta
                if (AppData.SolicitacaoAberta.GestaoConcluida == 0)
                {
                    this.NumeroSolicitacaoBarraMaisPrincipal.Text = NumeroSolicitacao(AppData.SolicitacaoAberta.NumeroGestao.ToString());
                }

                //Avisa o cliente que a solicitação foi concluída                
                else if (AppData.SolicitacaoAberta.ListaItens == AppData.SolicitacaoAberta.ListaItensConcluidos)
                {
                    this.NumeroSolicitacaoBarraMaisPrincipal.Text = NumeroSolicitacao(AppData.SolicitacaoAberta.NumeroGestao.ToString()) + " foi concluida.";
                }
                //Avisa o cliente que a solicitação está em processo o número de itens já finalizados
                //E exibe também o número de itens dessa solicitação
                else
                {
                    this.NumeroSolicitacaoBarraMaisPrincipal.Text = NumeroSolicitacao(AppData.SolicitacaoAberta.NumeroGestao.ToString()) + "." +
                    $" {AppData.SolicitacaoAberta.ListaItensConcluidos} de {AppData.SolicitacaoAberta.ListaItens} finalizado(s)";
                    
                }
                
            }
        }
        #endregion
        #region Métodos de Slide da página inicial
        private async void MainPageCarousel_PositionSelected(object sender, SelectedPositionChangedEventArgs e)
        {
            // The slide is found by the carousel position. A product id of zero or less means the
            // slide opens no product.
            int IdProduto = AppData.Slides[(int)e.SelectedPosition].IdProduto;
            if (IdProduto > 0)
            {
                ProdutoContentPage ncp = new ProdutoContentPage(Stylesheet.DefaultBackgroundColor, PageAba.MainPage)
                {
                    IdProduto = IdProduto,
                };
                // When any modal page is open, the first modal page is titled "Slide" before the
                // push.
                if (this.Navigation.ModalStack.Count > 0)
                    this.Navigation.ModalStack[0].Title = "Slide";
                // A failed push is caught and ignored, and the flag is still reset below.
                try
                {
                    this.FoiPressionado = true;
                    await this.Navigation.PushAsync(ncp);
                }
                catch (Exception)
                {

                }
            }
            // This calls the base OnAppearing, not this page's override, so the home sections are
            // not rebuilt after the carousel tap.
            base.OnAppearing();
            this.FoiPressionado = false;
        }

        private void MainPageCarousel_ItemSelected(object sender, ItemTappedEventArgs e)
        {
        }
        #endregion
        #region Cliques em Produto
        /// <summary>
        /// The tapped grid's grandparent must be a Grid with at least four children. Children 2 and
        /// 3 only set the loop count to two. A match is found by comparing each line's Line
        /// reference with the tapped grid, and it opens that product's page.
        /// </summary>
        private void GridProduto(Grid grid, bool isnew)
        {
            if (grid != null)
            {
                Grid grid2 = (Grid)grid.Parent;
                if (grid2 != null)
                {
                    ProdutoGridControl[] Lines = isnew ? this.AllNewLine : this.AllSeletedLine;

                    grid2 = (Grid)grid2.Parent;
                    if (grid2 != null)
                    {
                        Grid[] grids = new Grid[]
                       {
                          (Grid)grid2.Children[2],
                          (Grid)grid2.Children[3]
                       };
                        for (int i = 0; i < grids.Length; i++)
                        {
                            if (Lines[i].Line == grid && Lines[i] != null)
                            {
                                ProdutoContentPage ncp = new ProdutoContentPage(Stylesheet.DefaultBackgroundColor, PageAba.MainPage)
                                {
                                    IdProduto = Lines[i].IdProduto,
                                };
                                this.TelaProdutoPage = ncp;
                                this.EnviarParaPaginaClicada(this.TelaProdutoPage);
                            }
                        }
                    }
                }
            }
        }
        private void MainPageLineOne_Tapped(object sender, EventArgs e)
        {
            // The first line maps to the selected-line controls (isnew false).
            this.GridProduto((Grid)sender, false);
        }
        private void MainPageLineTwo_Tapped(object sender, EventArgs e)
        {
            // The second line maps to the new-line controls (isnew true).
            this.GridProduto((Grid)sender, true);
        }
        #endregion
        #region Manipulações do departamento
        public void Departamento_ViewCell_Tapped(object sender, EventArgs e)
        {
            // The count stays 0 when the resource is missing, and then the loop does nothing.
            int CodDep = 0;           
            ViewCell viewCell = sender as ViewCell;

            if (viewCell != null)
            {
                if (Application.Current.Resources.TryGetValue("ListViewCountDepartmentsHomePage", out Object codDepObj))
                    CodDep = (int)codDepObj;

                // For each index i, the resources "ListViewIdHomePage_i" and
                // "ListViewNameHomePage_i" are read. When the name equals the tapped label's text,
                // the id resource is cast to ProdutoGridPage and opened; the first match wins. For
                // example, a count of 3 checks indexes 0, 1 and 2.
                for (int codDepAux = 0; codDepAux < CodDep; codDepAux++)
                {
                    if (Application.Current.Resources.TryGetValue("ListViewIdHomePage_" + codDepAux, out Object campoCod))
                    {
                        if (Application.Current.Resources.TryGetValue("ListViewNameHomePage_" + codDepAux, out Object campoName))
                        {
                            Grid grid = (Grid)viewCell.View;
                            // Children[0] is the name label placed by CriaTemplateDepartamento, so
                            // only cells built from that template work here.
                            Label l = (Label)grid.Children[0];
                            if (l != null)
                            {
                                if (l.Text == (string)campoName)
                                {
                                    this.EnviarParaPaginaClicada((ProdutoGridPage)campoCod);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        //Modelo das células das listas de departamento, com o nome ligado ao campo informado
        private DataTemplate CriaTemplateDepartamento(string campo)
        {
            // Each cell holds a Grid whose only child is the label bound to the given field, and
            // each cell's Tapped event is wired to Departamento_ViewCell_Tapped.
            return new DataTemplate(() =>
            {
                Label nomeDepartamento = new Label
                {
                    StyleId = "NomeDepartamento",
                    Margin = new Thickness(5, 12),
                    TextColor = Color.Black,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                nomeDepartamento.SetBinding(Label.TextProperty, campo);

                Grid grid = new Grid();
                grid.Children.Add(nomeDepartamento);

                ViewCell viewCell = new ViewCell { View = grid };
                viewCell.Tapped += this.Departamento_ViewCell_Tapped;
                return viewCell;
            });
        }

        //Células da lista de grupos
        public DataTemplate TemplateGrupo => this.CriaTemplateDepartamento("NomeGrupo");

        //Células da lista de departamentos
        public DataTemplate TemplateDepartamento => this.CriaTemplateDepartamento("label");
        #endregion

        #region EventoHandlerBotões
        //Abre a tela de Procurar Produtos
        public void PesquisaProduto_BarraMainPage_Clicked()
        {
            // Each click creates a new search page with a new control.
            this.PesquisaPage = new PesquisaPage
            {
                LoadAllPage = new PesquisaPageControl(Stylesheet.DefaultBackgroundColor)
            };

            this.EnviarParaPaginaClicada(this.PesquisaPage);
        }

        //Evento para abrir a tela de Ver Mais                
        public void VejaMais_BarraMainPage_Clicked(ProdutoGridControl produtoGridControl)
        {
            // On the first call only, the control lists its items and gets its property-changed
            // handler, and the new page is cached in AppData. Later calls reuse the cached page
            // and just swap its LoadAllPage.
            if (AppData.produtoGridPage == null)
            {
                produtoGridControl.ListarItens(
                    Stylesheet.DefaultBackgroundColor, 
                    PageAba.MainPage).WaitAsync();
                produtoGridControl.propertyChanged = produtoGridControl.ListProdutosControl_PropertyChanged;

                this.GridProdutoPage = new ProdutoGridPage
                {
                    LoadAllPage = produtoGridControl
                };
                AppData.produtoGridPage = this.GridProdutoPage;
            }
            else
            {
                AppData.produtoGridPage.LoadAllPage = produtoGridControl;
                this.GridProdutoPage = AppData.produtoGridPage;
            }

            EnviarParaPaginaClicada(GridProdutoPage);
        }

        //Método para direcionar a página de maneira limpa.
        public async void EnviarParaPaginaClicada(ContentPage result)
        {
            // Offline, an alert is shown instead of navigating, and FoiPressionado stays
            // unchanged.
            if (CrossConnectivity.Current.IsConnected)
            {
                this.FoiPressionado = true;
                await this.Navigation.PushAsync(result);                
                this.FoiPressionado = false;
            }
            else
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
        }
        #endregion

    }
}
