/*
 * Builds, in code, the row template for a list on the order info page: each item becomes a
 * ViewCell whose grid shows quantity, product image, name with formatted price, and a total,
 * separated by thin divider columns. Every label and image is bound by property name to the row's
 * item, so the item's data drives all shown values. FindStyle looks up style keys first in the
 * page's resources and then in the application's resources.
 */
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace Mercado {
	public partial class Pedido_Info_Page : ContentPage {

		private DataTemplate CreateItemTemplate() {
			// The lambda runs on each instantiation of the template, so every row gets its own new
			// control tree and no view is shared between rows.
			return new DataTemplate(() => {
				var root = new Grid {
					Style = FindStyle("BackgroundColorListViewGrid"),
					Margin = new Thickness(0)
				};
				// The first row has zero height, so the spacer placed in it takes no space and the
				// visible content sits in the fixed 60-unit row below.
				root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
				root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });

				var spacer = new Grid();
				Grid.SetRow(spacer, 0);
				root.Children.Add(spacer);

				var background = new Grid();
				Grid.SetRow(background, 1);
				// The row's background color comes from the item's CorFundoEstoque property, so
				// each item can tint its own row.
				background.SetBinding(VisualElement.BackgroundColorProperty, "CorFundoEstoque");

				var columns = new Grid();
				// Fixed widths of 38, 1, 55, 1 and 50 total 145 units, and the star column takes
				// the rest. For example, a 360-wide row leaves 215 units for the product name and
				// price.
				columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(38) });
				columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
				columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
				columns.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
				columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

				var quantityCell = new Grid();
				Grid.SetColumn(quantityCell, 0);
				var quantityLabel = new Label {
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = 10,
					TextColor = Color.Black,
					Margin = new Thickness(5, 0, 0, 0)
				};
				quantityLabel.SetBinding(Label.TextProperty, "Qtd");
				quantityCell.Children.Add(quantityLabel);
				columns.Children.Add(quantityCell);

				// This 1-unit column acts as a vertical divider, and its look comes only from the
				// ColorLinhaGrid style.
				var leftLine = new Grid { Style = FindStyle("ColorLinhaGrid") };
				Grid.SetColumn(leftLine, 1);
				columns.Children.Add(leftLine);

				var imageCell = new Grid();
				Grid.SetColumn(imageCell, 2);
				var image = new Image { Margin = new Thickness(5) };
				image.SetBinding(Image.SourceProperty, "UrlImagem");
				imageCell.Children.Add(image);
				columns.Children.Add(imageCell);

				var productCell = new Grid { Margin = new Thickness(0, 5, 0, 10) };
				Grid.SetColumn(productCell, 3);
				productCell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				// The price row sizes to its label, and the name row takes the remaining height,
				// where the name is centered.
				productCell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var nameCell = new Grid();
				Grid.SetRow(nameCell, 0);
				var nameLabel = new Label {
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 11,
					TextColor = Color.Black
				};
				nameLabel.SetBinding(Label.TextProperty, "NomeProduto");
				nameCell.Children.Add(nameLabel);
				productCell.Children.Add(nameCell);

				var priceCell = new Grid();
				Grid.SetRow(priceCell, 1);
				var priceLabel = new Label {
					HorizontalTextAlignment = TextAlignment.Start,
					TextColor = Color.Gray,
					Margin = new Thickness(0, 0, 0, -3),
					FontAttributes = FontAttributes.Bold,
					FontSize = 11
				};
				priceLabel.SetBinding(Label.TextProperty, "PrecoExibidoFormatado");
				priceCell.Children.Add(priceLabel);
				productCell.Children.Add(priceCell);
				columns.Children.Add(productCell);

				var rightLine = new Grid { Style = FindStyle("ColorLinhaGrid") };
				Grid.SetColumn(rightLine, 4);
				columns.Children.Add(rightLine);

				var totalCell = new Grid();
				Grid.SetColumn(totalCell, 5);
				var totalLabel = new Label {
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.Black,
					Margin = new Thickness(-7, 0, 0, 0),
					FontSize = 10
				};
				totalLabel.SetBinding(Label.TextProperty, "Total");
				totalCell.Children.Add(totalLabel);
				columns.Children.Add(totalCell);

				background.Children.Add(columns);
				root.Children.Add(background);

				// ListView templates must produce cells, so the grid is wrapped in a ViewCell.
				return new ViewCell { View = root };
			});
		}

		private Style FindStyle(string key) {
			object value;
			// Page resources are checked first, so a page style overrides an application style
			// with the same key. The "as" cast yields null if the key holds something other than a
			// Style.
			if (Resources != null && Resources.TryGetValue(key, out value))
				return value as Style;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value as Style;
			// A null is returned when neither dictionary has the key, and the caller then assigns
			// no style to that grid.
			return null;
		}
	}
}
