/*
 * Shows the current cart on the order-finishing page. The constructor fills the cart list, the
 * total label and the finish button's enabled state from three ClassPesquisas queries.
 * CriaTemplateMeuCarrinho builds a row layout in code for each cart item, binding quantity, photo,
 * name, unit price and item total by property name. Its styles are resolved through EstiloRecurso,
 * which checks the page's resources before the application's.
 */
using Mercado.ClassControles;
using Mercado.ClassEntidades;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinalizaPedido_Page : ContentPage
    {
        private string StatusSalvaPedido = "";

        public FinalizaPedido_Page()
        {
            InitializeComponent();

            // Items are shown as the query returns them; the row template binds QtdFormated,
            // UrlFoto, NomeProduto, PrecoCompra and PrecoTotal on each one.
            LvMeuCarrinho.ItemsSource = ClassPesquisas.PesquisaMeuCarrinho();

            // The total is concatenated as returned, so its number format comes from the query,
            // unlike the per-item prices, which the template formats itself.
            LblTotalPedido.Text = "R$ " + ClassPesquisas.PesquisaMeuCarrinhoTotalPrice();

            // Whether the order can be finished is decided by the query, not computed here from
            // the cart contents.
            BtnFinalizarPedido.IsEnabled = ClassPesquisas.PesquisaMeuCarrinhoBtnFinalizarPedido();
        }

        //Busca um estilo primeiro nos recursos da página e depois nos recursos do app
        private Style EstiloRecurso(string chave)
        {
            // The null check covers a page without its own resources, and TryGetValue lets a
            // missing key fall through to the application lookup.
            if (Resources != null && Resources.TryGetValue(chave, out object recurso))
                return (Style)recurso;

            // The application indexer is read directly, so a key found in neither place raises an
            // exception, and a resource that is not a Style fails the cast.
            return (Style)Application.Current.Resources[chave];
        }

        //Template de cada item do carrinho: quantidade, foto, nome, preço unitário e total
        private DataTemplate CriaTemplateMeuCarrinho()
        {
            // The factory runs for each created cell, so every row gets its own views and
            // bindings.
            return new DataTemplate(() =>
            {
                var gridCelula = new Grid
                {
                    Style = EstiloRecurso("BackgroundColorListViewGrid"),
                    Margin = new Thickness(0)
                };
                // Row 0 has zero height, so gridTopo takes no visible space, and row 1 holds the
                // white 60-unit content.
                gridCelula.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
                gridCelula.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });

                var gridTopo = new Grid();
                Grid.SetRow(gridTopo, 0);
                gridCelula.Children.Add(gridTopo);

                var gridFundo = new Grid { BackgroundColor = Color.White };
                Grid.SetRow(gridFundo, 1);

                var gridColunas = new Grid();
                // Column widths are 38 for quantity, a 1-wide divider, 55 for the photo, the
                // remaining width for name and price, another 1-wide divider, and 50 for the item
                // total.
                gridColunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(38) });
                gridColunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
                gridColunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
                gridColunas.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                gridColunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
                gridColunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                //Quantidade
                var gridQtd = new Grid();
                Grid.SetColumn(gridQtd, 0);
                var lblQtd = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 10,
                    TextColor = Color.Black,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                lblQtd.SetBinding(Label.TextProperty, "QtdFormated");
                gridQtd.Children.Add(lblQtd);
                gridColunas.Children.Add(gridQtd);

                // The 1-wide columns hold only a styled grid, which draws the divider between
                // sections.
                var gridLinha1 = new Grid { Style = EstiloRecurso("ColorLinhaGrid") };
                Grid.SetColumn(gridLinha1, 1);
                gridColunas.Children.Add(gridLinha1);

                //Foto do produto
                var gridFoto = new Grid();
                Grid.SetColumn(gridFoto, 2);
                var imgFoto = new Image { Margin = new Thickness(5) };
                imgFoto.SetBinding(Image.SourceProperty, "UrlFoto");
                gridFoto.Children.Add(imgFoto);
                gridColunas.Children.Add(gridFoto);

                //Nome e preço unitário
                var gridDescricao = new Grid { Margin = new Thickness(0, 5, 0, 10) };
                Grid.SetColumn(gridDescricao, 3);
                gridDescricao.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // The name row takes the leftover height and the price row only what it needs,
                // which keeps the unit price at the bottom of the description area.
                gridDescricao.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var gridNome = new Grid();
                Grid.SetRow(gridNome, 0);
                var lblNome = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 11,
                    TextColor = Color.Black
                };
                lblNome.SetBinding(Label.TextProperty, "NomeProduto");
                gridNome.Children.Add(lblNome);
                gridDescricao.Children.Add(gridNome);

                var gridPreco = new Grid();
                Grid.SetRow(gridPreco, 1);
                var lblPreco = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Gray,
                    Margin = new Thickness(0, 0, 0, -3),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 11
                };
                // N uses the current culture with two decimals, so a PrecoCompra of 1234.5 shows
                // as "R$ 1,234.50" in an English culture and "R$ 1.234,50" in pt-BR.
                lblPreco.SetBinding(Label.TextProperty, "PrecoCompra", stringFormat: "R$ {0:N}");
                gridPreco.Children.Add(lblPreco);
                gridDescricao.Children.Add(gridPreco);
                gridColunas.Children.Add(gridDescricao);

                var gridLinha2 = new Grid { Style = EstiloRecurso("ColorLinhaGrid") };
                Grid.SetColumn(gridLinha2, 4);
                gridColunas.Children.Add(gridLinha2);

                //Total do item
                var gridTotal = new Grid();
                Grid.SetColumn(gridTotal, 5);
                var lblTotal = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    Margin = new Thickness(-7, 0, 0, 0),
                    FontSize = 10
                };
                lblTotal.SetBinding(Label.TextProperty, "PrecoTotal", stringFormat: "R$ {0:N}");
                gridTotal.Children.Add(lblTotal);
                gridColunas.Children.Add(gridTotal);

                gridFundo.Children.Add(gridColunas);
                gridCelula.Children.Add(gridFundo);

                return new ViewCell { View = gridCelula };
            });
        }
    }
}
