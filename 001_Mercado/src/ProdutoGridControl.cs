/*
 * Builds the header and body pieces of a product section. The header is a colored title bar that
 * holds the group name and, on tabbed pages, a white "VEJA MAIS" box; the body is an empty Grid
 * for the products. Both constructors that take arguments register the instance in a static
 * ProdutoGridControlModelView list for the Main or Second tab, so that shared list collects every
 * control built for those tabs, and this code only ever adds to it. The section flags and
 * CodOfertaSecao feed CodGrupov0, which tags the group type.
 */
using Xamarin.Forms;

namespace Mercado
{
    public partial class ProdutoGridControl
    {
        /// <summary>
        /// The department and group ids stay 0 until a caller sets them.
        /// </summary>
        int _idDepartamento = 0;
        public int IdDepartamento
        {
            get => _idDepartamento;
            set => _idDepartamento = value;
        }

        int _idgrupo = 0;
        public int IdGrupo
        {
            get => _idgrupo;
            set => _idgrupo = value;
        }

        StackLayout cointanerTitulo;
        public StackLayout CointanerTitulo
        {
            get => cointanerTitulo;
            set => cointanerTitulo = value;
        }

        Label nomegrupo_Label;
        Label Nomegrupo_Label
        {
            get => nomegrupo_Label;
            set => nomegrupo_Label = value;
        }

        Grid containerGrid;
        public Grid ContainerGrid
        {
            get => containerGrid;
            set => containerGrid = value;
        }

        /// <summary>
        /// Setting Nomegrupo later changes only this field; the label text is fixed when the
        /// constructor runs.
        /// </summary>
        string nomeGrupo;
        public string Nomegrupo 
        { 
            get => nomeGrupo; 
            set => nomeGrupo = value; 
        }

        public string NomegrupoAux { get; set; }

        public bool SecaoIsOfertas { get; set; } = false;
        public int CodOfertaSecao { get; set; } = 0;
        public bool SecaoIsExclusivo { get; set; } = false;
        public bool SecaoIsClube { get; set; } = false;
        public bool SecaoIsAtacado { get; set; } = false;
        /// <summary>
        /// Set only by the constructors and only when the tab is Second; otherwise it keeps its
        /// default value.
        /// </summary>
        public Color Cor { get; set; }

        /// <summary>
        /// Marca do grupo (Constantes.TipoGrupo): numa seção de ofertas, o seu código de oferta; senão GRUPO.
        /// </summary>
        public int CodGrupov0 => (SecaoIsOfertas || SecaoIsExclusivo || SecaoIsClube || SecaoIsAtacado) ? CodOfertaSecao : (int)Constantes.TipoGrupo.GRUPO;

        /// <summary>
        /// Leaves the title bar, the label and the grid null, so callers must not read
        /// CointanerTitulo or ContainerGrid from an instance built this way.
        /// </summary>
        public ProdutoGridControl()
        {
        }
        /// <summary>
        /// Builds the label, the white box and the title bar, registers the instance by tab, then
        /// fills the bar and creates the empty product grid.
        /// </summary>
        public ProdutoGridControl(string Nomegrupo, Color BackgroundColor, bool isTitulo = true , PageAba aba = PageAba.None)
        {
            if (aba == PageAba.Second)
            {
                Cor = BackgroundColor;
            }

            this.nomeGrupo = Nomegrupo;

            // A null Nomegrupo is shown as an empty string.
            nomegrupo_Label = new Label
            {
                Text = Nomegrupo ?? "",
                Margin = new Thickness(7,5),
                FontSize = 18,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Italic,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            Grid grid_aux = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(2,2, 0, 2),
                BackgroundColor = Color.White,
            };

            var label_aux = new Label
            {
                Margin = new Thickness(5, 0),
                Text = "VEJA MAIS",
                FontSize = 9,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            grid_aux.Children.Add(label_aux);

            //Titulo Produto
            CointanerTitulo = new StackLayout()
            {
                Margin = new Thickness(-6,0 ),
                BackgroundColor = BackgroundColor,
                Orientation = StackOrientation.Horizontal,
            };

            // The instance is registered by reference, so the label and grid attached after this
            // point are also visible through the static list.
            switch (aba)
            {
                case PageAba.Main:
                    ProdutoGridControlModelView.ItemProdutoGridControl_Main.Add(this);
                    break;

                case PageAba.Second:
                    ProdutoGridControlModelView.ItemProdutoGridControl_Second.Add(this);

                    break;
                default:
                    break;
            }            

            // isTitulo only hides the bar; the bar is still built and filled.
            CointanerTitulo.IsVisible = isTitulo;
            

            CointanerTitulo.Children.Add(Nomegrupo_Label);

            // With PageAba.None the bar holds only the name label.
            if (aba != PageAba.None)
                CointanerTitulo.Children.Add(grid_aux);

            ContainerGrid = new Grid   
            {
            };

        }
        /// <summary>
        /// Builds the same layout with a fixed 35-unit bar height and tighter margins, and takes
        /// the label text as given. The VEJA MAIS text is added only when isVejaMais is true.
        /// </summary>
        public ProdutoGridControl(string Nomegrupo, Color BackgroundColor, bool isTitulo, bool isVejaMais, PageAba aba)
        {
            if (aba == PageAba.Second)
            {
                Cor = BackgroundColor;
            }

            this.nomeGrupo = Nomegrupo;

            nomegrupo_Label = new Label
            {
                Text = Nomegrupo,
                Margin = new Thickness(5, 0),
                FontSize = 18,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Italic,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            Grid grid_aux = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(2,2, 0, 2),
                BackgroundColor = Color.White,
            };

            // When isVejaMais is false but aba is not None, the white box is still added to the
            // bar, just without any text.
            if (isVejaMais)
            {
                var label_aux = new Label
                {
                    Margin = new Thickness(5, 0),
                    Text = "VEJA MAIS",
                    FontSize = 9,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                grid_aux.Children.Add(label_aux);
            }

            //Titulo Produto
            CointanerTitulo = new StackLayout
            {
                HeightRequest = 35,
                Margin = new Thickness(-5, 0, -5, 0 ),
                BackgroundColor = BackgroundColor,
                Orientation = StackOrientation.Horizontal,
            };

            switch (aba)
            {
                case PageAba.Main:
                    ProdutoGridControlModelView.ItemProdutoGridControl_Main.Add(this);
                    break;

                case PageAba.Second:
                    ProdutoGridControlModelView.ItemProdutoGridControl_Second.Add(this);

                    break;
                default:
                    break;
            }

            CointanerTitulo.IsVisible = isTitulo;        


            CointanerTitulo.Children.Add(Nomegrupo_Label);

            if (aba != PageAba.None)
                CointanerTitulo.Children.Add(grid_aux);
        

            ContainerGrid = new Grid
            {
            };
           
        }
    }
}
