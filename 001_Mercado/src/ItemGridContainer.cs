/*
 * Wraps the controls that show one product in a grid. The first constructor builds fresh labels
 * from a Produto. The second recovers existing controls from a laid-out StackLayout by their child
 * positions. The first constructor sets neither Container nor Container_Info, so
 * SetBackgroundColor and RemoveBackgroundColor need an instance from the second constructor. The
 * second does not set Produto, so SetObjetcProduto must run before SetObjectInControl.
 */
using Mercado.Models;
using System;
using Xamarin.Forms;

namespace Mercado
{
    partial class ItemGridContainer
    {
        public int id { get; private set; }
        public Image Foto { get; private set; }
        public Label NomeProduto { get; private set; }
        public Label Preco { get; private set; }
        public Label PrecoAntigo { get; private set; }
        public Produto Produto { get; set; }
        private Grid Container;
        public StackLayout ContainerProduto_Main;
        public StackLayout Container_Info;
        public Label Quantidade_Label;
        /// <summary>
        /// Static, so all instances share it, and each constructor call overwrites it.
        /// </summary>
        public static Color BackgroundColor { get; set; }

        public ItemGridContainer(Produto prod)
        {
            BackgroundColor = Stylesheet.DefaultBackgroundColor;
            this.Foto = new Image() { Source = prod.UrlFoto };
            // The label properties are created in this constructor from the product data.
            this.NomeProduto = new Label() { Text = prod.NomeProduto };
            // The "C" format uses the current culture. PrecoAntigo is built by plain concatenation
            // with "R$ ", so its digits follow a different format.
            this.Preco = new Label() { Text = prod.Preco.ToString("C") };
            this.PrecoAntigo = new Label() { Text = "R$ " + prod.PrecoAntigo };
            Quantidade_Label = new Label() { Text = prod.Qtd.ToString() };
            // The id goes through a label so that both constructors can share SetId.
            Label lb = new Label() { Text = prod.Id.ToString() };
            this.SetId(lb);
            this.SetObjetcProduto(prod);
            this.SetObjectInControl();
        }

        public ItemGridContainer(Grid container, StackLayout second)
        {
            BackgroundColor = Stylesheet.DefaultBackgroundColor;
            this.Container = container;
            this.ContainerProduto_Main = second;

            // Layout rule: if the first child is a Grid whose first child is an Image, the photo
            // grid is at 0, otherwise at 1. The name label follows at index+1 and the price stack
            // at index+2.
            int index = second.Children[0] as Grid != null && (second.Children[0] as Grid).Children[0] as Image != null ? 0 : 1;
            this.Foto = (Image)((Grid)second.Children[index]).Children[0];
            this.NomeProduto = (Label)second.Children[index + 1];
            StackLayout precoMainContent = (StackLayout)second.Children[index + 2];
            // In the price stack, child 1 is the current price. Child 0 is a Grid that holds the
            // old price as its second child.
            this.Preco = (Label)precoMainContent.Children[1];
            this.PrecoAntigo = (Label)((Grid)precoMainContent.Children[0]).Children[1];
            // The info stack is at index+3, or at index+4 when a Label occupies index+3. Inside
            // it, child 0 is the quantity label and child 1 is the id label.
            this.Container_Info = (StackLayout)second.Children[second.Children[index + 3] is Label ? index + 4 : index + 3];
            this.Quantidade_Label = (Label)Container_Info.Children[0];
            Label lb = (Label)Container_Info.Children[1];
            this.SetId(lb);
        }

        private void SetId(Label id_label)
        {
            // Throws FormatException if the label text is empty or not an integer.
            this.id = Int32.Parse(id_label.Text);
        }

        public void SetObjetcProduto(Produto produto)
        {
            Produto = produto;
        }

        public void SetObjectInControl()
        {
            // Throws NullReferenceException if Produto has not been set.
            this.Quantidade_Label.Text = Produto.QtdFormated;
        }

        public void SetBackgroundColor()
        {
            this.Container.BackgroundColor = Stylesheet.DefaultBackgroundColor;
            this.Container_Info.IsVisible = true;
            this.ContainerProduto_Main.IsVisible = true;
        }

        /// <summary>
        /// Hides only the info area. SetBackgroundColor makes both the info area and
        /// ContainerProduto_Main visible again.
        /// </summary>
        public void RemoveBackgroundColor()
        {
            this.Container_Info.IsVisible = false;
            this.Container.BackgroundColor = Color.White;
        }
    }
}
