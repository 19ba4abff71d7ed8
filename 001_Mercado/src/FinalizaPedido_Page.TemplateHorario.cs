using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class FinalizaPedido_Page : ContentPage
    {
        private DataTemplate CreateHorarioTemplate()
        {
            // The factory runs once per cell, so every row gets its own labels, grids and name
            // scope.
            return new DataTemplate(CreateHorarioCell);
        }

        private ViewCell CreateHorarioCell()
        {
            var diaTitulo = new Label
            {
                Text = "DIA",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 11
            };

            var diaTituloGrid = new Grid { Margin = new Thickness(0, 2) };
            Grid.SetRow(diaTituloGrid, 0);
            diaTituloGrid.Children.Add(diaTitulo);

            var diaSelecionado = new Label
            {
                Margin = new Thickness(0, 8, 0, 0),
                FontSize = 12,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            // The path is matched against the item's property name exactly as written here.
            diaSelecionado.SetBinding(Label.TextProperty, "DiaSelecinado");

            var diaSelecionadoGrid = new Grid { Margin = new Thickness(0, -10) };
            Grid.SetRow(diaSelecionadoGrid, 1);
            diaSelecionadoGrid.Children.Add(diaSelecionado);

            // FindStyle throws when "ColorDefaultGrid" is in neither the page nor the application
            // resources, and then no cell can be built.
            var diaGrid = new Grid { Style = FindStyle("ColorDefaultGrid") };
            Grid.SetColumn(diaGrid, 0);
            diaGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            diaGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            diaGrid.Children.Add(diaTituloGrid);
            diaGrid.Children.Add(diaSelecionadoGrid);

            var nomeHorario = new Label
            {
                Margin = new Thickness(5, 10),
                TextColor = Color.Black,
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            nomeHorario.SetBinding(Label.TextProperty, "TextoHorario");

            var horarioGrid = new Grid();
            Grid.SetColumn(horarioGrid, 1);
            horarioGrid.Children.Add(nomeHorario);

            var cellGrid = new Grid { HeightRequest = 53 };
            // The first column is 53 wide, the same as the cell height, so the day block is
            // square.
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(53) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cellGrid.Children.Add(diaGrid);
            cellGrid.Children.Add(horarioGrid);

            var cell = new ViewCell();
            // Each cell gets its own scope, so every row can register "NomeHorario" without a
            // duplicate-name clash.
            var scope = new NameScope();
            NameScope.SetNameScope(cell, scope);
            ((INameScope)scope).RegisterName("NomeHorario", nomeHorario);
            if (nomeHorario.StyleId == null)
            {
                nomeHorario.StyleId = "NomeHorario";
            }

            cell.Tapped += Horario_ViewCell_Tapped;
            cell.Appearing += ViewCell_Appearing;
            cell.View = cellGrid;
            return cell;
        }

        private Style FindStyle(string key)
        {
            object value;
            // Page resources win over application resources. A value under the key that is not a
            // Style makes the cast throw.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return (Style)value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (Style)value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
