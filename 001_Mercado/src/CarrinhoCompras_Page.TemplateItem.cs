/*
 * Builds, in code, the view for one row of a shopping-cart list. It is a ViewCell whose grid shows
 * a quantity, a photo, a product name with unit price, and a line total, each bound by property
 * name to the row's binding context. Colors for the row background and the thin dividers come from
 * application resource styles, looked up by key. If a key is missing, the element keeps its
 * default look.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Mercado
{
	public partial class CarrinhoCompras_Page : ContentPage
	{
		private sealed class ItemCarrinhoTemplate
		{
			/// <summary>
			/// Each call builds a fresh ViewCell and element tree, so cells never share controls;
			/// returning object fits the Func&lt;object&gt; that a DataTemplate constructor
			/// accepts.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var celula = new ViewCell();

				var grade = new Grid
				{
					Style = BuscarEstilo("BackgroundColorListViewGrid"),
					Margin = new Thickness(0),
				};
				// Row 0 has zero height, so linhaTopo takes no visible space; only the 63-unit row
				// 1 shows content.
				grade.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
				grade.RowDefinitions.Add(new RowDefinition { Height = new GridLength(63) });

				var linhaTopo = new Grid();
				Grid.SetRow(linhaTopo, 0);
				grade.Children.Add(linhaTopo);

				var fundoBranco = new Grid { BackgroundColor = Color.White };
				Grid.SetRow(fundoBranco, 1);

				// Five columns are fixed (40+1+55+1+50 = 147 units), and the star column takes the
				// rest. For example, a 360-unit-wide cell leaves 213 units for name and price.
				var colunas = new Grid();
				colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
				colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
				colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
				colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
				colunas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

				var gradeQuantidade = new Grid();
				Grid.SetColumn(gradeQuantidade, 0);
				var labelQuantidade = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = 10,
					TextColor = Color.Black,
					Margin = new Thickness(5, 0, 0, 0),
				};
				labelQuantidade.SetBinding(Label.TextProperty, "QtdFormated");
				gradeQuantidade.Children.Add(labelQuantidade);
				colunas.Children.Add(gradeQuantidade);

				// This column is only 1 unit wide, so this grid shows as a vertical divider line
				// between quantity and photo, styled by the resource.
				var divisoria1 = new Grid { Style = BuscarEstilo("ColorLinhaGrid") };
				Grid.SetColumn(divisoria1, 1);
				colunas.Children.Add(divisoria1);

				var gradeFoto = new Grid();
				Grid.SetColumn(gradeFoto, 2);
				var imagemFoto = new Image { Margin = new Thickness(5) };
				imagemFoto.SetBinding(Image.SourceProperty, "UrlFoto");
				gradeFoto.Children.Add(imagemFoto);
				colunas.Children.Add(gradeFoto);

				var gradeProduto = new Grid { Margin = new Thickness(0, 5, 0, 10) };
				Grid.SetColumn(gradeProduto, 3);
				gradeProduto.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				// The name row stretches to fill the height and the price row sizes to its text,
				// so the price sits at the bottom and the name centers above it.
				gradeProduto.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var gradeNome = new Grid();
				Grid.SetRow(gradeNome, 0);
				var labelNome = new Label
				{
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 10,
					TextColor = Color.Black,
				};
				labelNome.SetBinding(Label.TextProperty, "NomeProduto");
				gradeNome.Children.Add(labelNome);
				gradeProduto.Children.Add(gradeNome);

				var gradePreco = new Grid();
				Grid.SetRow(gradePreco, 1);
				var labelPreco = new Label
				{
					HorizontalTextAlignment = TextAlignment.Start,
					TextColor = Color.Gray,
					Margin = new Thickness(0, 0, 0, -3),
					FontAttributes = FontAttributes.Bold,
					FontSize = 11,
				};
				// The N format uses the current culture with two decimals by default. For example,
				// 12.5 becomes "R$ 12,50" under pt-BR and "R$ 12.50" under the invariant culture.
				labelPreco.SetBinding(Label.TextProperty, "PrecoCompra", stringFormat: "R$ {0:N}");
				gradePreco.Children.Add(labelPreco);
				gradeProduto.Children.Add(gradePreco);
				colunas.Children.Add(gradeProduto);

				var divisoria2 = new Grid { Style = BuscarEstilo("ColorLinhaGrid") };
				Grid.SetColumn(divisoria2, 4);
				colunas.Children.Add(divisoria2);

				var gradeTotal = new Grid();
				Grid.SetColumn(gradeTotal, 5);
				var labelTotal = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.Black,
					Margin = new Thickness(-7, 0, 0, 0),
					FontSize = 10,
				};
				labelTotal.SetBinding(Label.TextProperty, "PrecoTotal", stringFormat: "R$ {0:N}");
				gradeTotal.Children.Add(labelTotal);
				colunas.Children.Add(gradeTotal);

				fundoBranco.Children.Add(colunas);
				grade.Children.Add(fundoBranco);

				celula.View = grade;
				return celula;
			}

			private static Style BuscarEstilo(string chave)
			{
				// Returns null when there is no running Application, when the key is absent, or
				// when the stored value is not a Style, because the as cast yields null.
				if (Application.Current != null && Application.Current.Resources.TryGetValue(chave, out object valor))
					return valor as Style;
				return null;
			}
		}
	}
}
