/*
 * Builds the item template for the carousel page's list of branches. Each item becomes a ViewCell
 * of nested grids: a colored title bar with the bound branch name, then a street-and-number line
 * and a neighborhood-city-state line, on a light gray background. The outer grid's style is looked
 * up first in the page's resources, then in the application's.
 */
using Xamarin.Forms;

namespace Mercado {
	public partial class Apresentacao_Page : CarouselPage {
		private DataTemplate CriarTemplateFiliais() {
			// The factory lambda runs once for each cell the list creates, so every cell gets its
			// own controls and style lookup.
			return new DataTemplate(() => {
				object estiloGrid;
				// If neither dictionary holds the key, estiloGrid stays null and the "as Style"
				// cast below leaves the outer grid unstyled.
				if (!Resources.TryGetValue("BackgroundColorListViewGrid", out estiloGrid))
					Application.Current.Resources.TryGetValue("BackgroundColorListViewGrid", out estiloGrid);

				Label nomeFilial_Label = new Label {
					TextColor = Color.White,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = 17,
					FontAttributes = FontAttributes.Bold,
					Margin = new Thickness(5)
				};
				nomeFilial_Label.SetBinding(Label.TextProperty, "NomeFilial");

				Grid titulo_Grid = new Grid {
					Margin = new Thickness(-5, -5, -5, 0)
				};
				titulo_Grid.SetBinding(VisualElement.BackgroundColorProperty, "CorTitulo");
				titulo_Grid.Children.Add(nomeFilial_Label);
				// Rows 0, 1 and 2 match the three Auto rows of conteudo_Grid, stacking the title,
				// street and neighborhood lines in that order.
				Grid.SetRow(titulo_Grid, 0);

				Label logradouro_Label = new Label {
					Margin = new Thickness(0, -4, 0, 0),
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 14,
					TextColor = Color.Black
				};
				logradouro_Label.SetBinding(Label.TextProperty, "LogradouroNumero");

				Grid logradouro_Grid = new Grid();
				logradouro_Grid.Children.Add(logradouro_Label);
				Grid.SetRow(logradouro_Grid, 1);

				Label bairro_Label = new Label {
					Margin = new Thickness(0, -7, 0, 0),
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 14,
					TextColor = Color.Black
				};
				bairro_Label.SetBinding(Label.TextProperty, "BairroCidadeEstado");

				Grid bairro_Grid = new Grid();
				bairro_Grid.Children.Add(bairro_Label);
				Grid.SetRow(bairro_Grid, 2);

				Grid conteudo_Grid = new Grid {
					Margin = new Thickness(5),
					RowDefinitions = {
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					}
				};
				conteudo_Grid.Children.Add(titulo_Grid);
				conteudo_Grid.Children.Add(logradouro_Grid);
				conteudo_Grid.Children.Add(bairro_Grid);

				Grid fundo_Grid = new Grid {
					BackgroundColor = Color.FromRgb(233, 233, 233)
				};
				fundo_Grid.Children.Add(conteudo_Grid);

				Grid externo_Grid = new Grid {
					Style = estiloGrid as Style,
					Margin = new Thickness(5)
				};
				externo_Grid.Children.Add(fundo_Grid);

				return new ViewCell {
					View = externo_Grid
				};
			});
		}
	}
}
