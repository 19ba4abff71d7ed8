/*
 * Builds the order-completion page, gives it a new FinalizaPedido_ViewModel as its binding
 * context, and creates payment-method cells in code. Tapping a cell reads the payment item bound
 * to that cell and passes its name to the page's view model.
 */
using Mercado.ViewModel.Finaliza_Pedido;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinalizaPedido_Page : ContentPage
	{
        public FinalizaPedido_Page ()
		{
			InitializeComponent ();

            // The tap handler casts BindingContext back to FinalizaPedido_ViewModel, so setting
            // any other type here would make taps throw InvalidCastException.
            BindingContext = new FinalizaPedido_ViewModel();
        }

        void FormaPagamento_ViewCell_Tapped(object sender, System.EventArgs e)
        {
            // The sender is the tapped ViewCell, and its BindingContext is the list item, which
            // must be a FormaPagamento_ViewModel or the cast throws.
            var selectedFormaPagamento = (FormaPagamento_ViewModel)((ViewCell)sender).BindingContext;
            FinalizaPedido_ViewModel viewModel = (FinalizaPedido_ViewModel)BindingContext;
            // Only the name is passed, so the view model identifies the chosen payment method by
            // its text.
            viewModel.MyFormaPagamento(selectedFormaPagamento.NomeFormaPagamento);
        }

        ViewCell CriaFormaPagamentoCell()
        {
            var viewCell = new ViewCell { Height = 40 };
            viewCell.Tapped += FormaPagamento_ViewCell_Tapped;

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The Auto column sizes to the image, and the Star column takes all remaining width
            // for the name.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var imagemGrid = new Grid();
            Grid.SetColumn(imagemGrid, 0);
            var imagem = new Image
            {
                HeightRequest = 50,
                Margin = new Thickness(5)
            };
            // String paths resolve against each cell's item at runtime; a misspelled path leaves
            // the image blank without raising an error.
            imagem.SetBinding(Image.SourceProperty, "UrlFormaPagamento");
            imagemGrid.Children.Add(imagem);
            grid.Children.Add(imagemGrid);

            var nomeGrid = new Grid();
            Grid.SetColumn(nomeGrid, 1);
            var nomePagamento = new Label
            {
                StyleId = "NomePagamento",
                TextColor = Color.Black,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            nomePagamento.SetBinding(Label.TextProperty, "NomeFormaPagamento");
            nomeGrid.Children.Add(nomePagamento);
            grid.Children.Add(nomeGrid);

            viewCell.View = grid;
            return viewCell;
        }
    }
}
