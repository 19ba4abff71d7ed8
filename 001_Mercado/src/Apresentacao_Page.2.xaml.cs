/*
 * Builds a five-page swipeable introduction in code: four image slides, then a store-selection
 * page. On that last page a list of stores sits in the same grid cell as a hidden dialog, so the
 * dialog covers the list when it is shown. Store data loads asynchronously from the constructor
 * into the list. Tapping a store, or accepting in the dialog, replaces this page in the navigation
 * stack with the next page. When no user is stored in SecureStorage, a login modal opens instead.
 * Button_Clicked and the dialog handlers share filialEscolhida and switch visibility between
 * Filiais_Grid and Mensagem_Dialog_Grid.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class Apresentacao_Page : CarouselPage
    {
        /// <summary>
        /// Store shown in the dialog. Button_Clicked checks it to choose between showing the dialog
        /// and revealing the store list.
        /// </summary>
        FilialModel filialEscolhida = null;

        /// <summary>
        /// Points to this same page, so scroll calls read as calls on the carousel.
        /// </summary>
        private CarouselPage carouselPage;
        private Image Slide1_Image;
        private Image FistSeta_Image;
        private Image Slide2_Image;
        private Image Slide3_Image;
        private Image Slide4_Image;
        private Grid Filiais_Grid;
        private ListView Filiais_ListView;
        private Button Comecar_Button;
        private Grid Mensagem_Dialog_Grid;
        private Label NomeLoja_Label;
        private Grid Entrega_Grid;
        private Label ValorMinimoEntrega_Label;
        private Grid Retirada_Grid;
        private Label ValorMinimoRetirada_Label;
        private Grid Msg_InfoDisponibilidade_Grid;
        private Button Msg_InfoDisponibilidade_Button;

        public Apresentacao_Page()
        {
            // The pages must exist before loading starts, because CarregarFilais writes into
            // Filiais_ListView.
            InitializeComponent();

            CarregarFilais();
        }

        private void InitializeComponent()
        {
            carouselPage = this;
            BackgroundColor = Color.White;
            NavigationPage.SetHasNavigationBar(this, false);

            Children.Add(CriarSlide(0, "apresentacao1.jpg", new Thickness(8, 8, 8, 25), out Slide1_Image, out FistSeta_Image));
            Children.Add(CriarSlide(1, "apresentacao2.jpg", new Thickness(8, 8, 8, 25), out Slide2_Image, out _));
            Children.Add(CriarSlide(2, "apresentacao3.jpg", new Thickness(8, 8, 8, 25), out Slide3_Image, out _));
            Children.Add(CriarSlide(3, "apresentacao4.jpg", new Thickness(8, 8, 8, 20), out Slide4_Image, out _));

            // Escolha da loja
            var logoImage = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(15),
                Source = "logo.jpg"
            };
            var logoGrid = new Grid();
            logoGrid.Children.Add(logoImage);

            var tituloFiliaisLabel = new Label
            {
                Text = "SELECIONE A LOJA DE SUA PREFERÊNCIA",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 18,
                TextColor = Color.Black
            };
            var tituloFiliaisGrid = new Grid();
            tituloFiliaisGrid.Children.Add(tituloFiliaisLabel);

            Filiais_ListView = new ListView
            {
                SeparatorVisibility = Device.RuntimePlatform == Device.iOS ? SeparatorVisibility.None : SeparatorVisibility.Default,
                BackgroundColor = Color.White,
                HasUnevenRows = true
            };
            Filiais_ListView.SetBinding(ListView.ItemsSourceProperty, "filiais");
            Filiais_ListView.ItemTapped += Filiais_ListView_ItemTapped;
            var listaFiliaisGrid = new Grid();
            listaFiliaisGrid.Children.Add(Filiais_ListView);

            Filiais_Grid = new Grid { IsVisible = false };
            AdicionarLinhas(Filiais_Grid, GridLength.Auto, GridLength.Auto);
            Filiais_Grid.Children.Add(tituloFiliaisGrid, 0, 0);
            Filiais_Grid.Children.Add(listaFiliaisGrid, 0, 1);

            var filiaisContainerGrid = new Grid();
            filiaisContainerGrid.Children.Add(Filiais_Grid);

            var cabecalhoGrid = new Grid { VerticalOptions = LayoutOptions.Center };
            AdicionarLinhas(cabecalhoGrid, GridLength.Auto, GridLength.Auto);
            cabecalhoGrid.Children.Add(logoGrid, 0, 0);
            cabecalhoGrid.Children.Add(filiaisContainerGrid, 0, 1);

            var conteudoGrid = new Grid();
            conteudoGrid.Children.Add(cabecalhoGrid);

            Comecar_Button = new Button
            {
                Text = "Vamos começar",
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = MargemPorPlataforma(new Thickness(0), new Thickness(0, 0, 0, 15)),
                Style = Recurso("ColorDefaultButton")
            };
            Comecar_Button.Clicked += Button_Clicked;
            var botaoGrid = new Grid { Style = Recurso("ColorDefaultGrid") };
            botaoGrid.Children.Add(Comecar_Button);

            var selecaoGrid = new Grid();
            AdicionarLinhas(selecaoGrid, GridLength.Star, GridLength.Auto);
            selecaoGrid.Children.Add(conteudoGrid, 0, 0);
            selecaoGrid.Children.Add(botaoGrid, 0, 1);

            // Mensagem com os dados da loja
            NomeLoja_Label = new Label
            {
                TextColor = Color.Black,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var nomeLojaGrid = new Grid();
            nomeLojaGrid.Children.Add(NomeLoja_Label);

            var disponibilizaLabel = new Label
            {
                Text = "NOSSA LOJA DISPONIBILIZA",
                TextColor = Color.Black,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var disponibilizaGrid = new Grid();
            disponibilizaGrid.Children.Add(disponibilizaLabel);

            Entrega_Grid = CriarOpcaoGrid("Entregas a domicílio", out ValorMinimoEntrega_Label);
            Retirada_Grid = CriarOpcaoGrid("Retirada em loja", out ValorMinimoRetirada_Label);

            var opcoesGrid = new Grid { Margin = new Thickness(5, 0) };
            AdicionarLinhas(opcoesGrid, GridLength.Auto, GridLength.Auto);
            opcoesGrid.Children.Add(Entrega_Grid, 0, 0);
            opcoesGrid.Children.Add(Retirada_Grid, 0, 1);

            var lojaGrid = new Grid();
            AdicionarLinhas(lojaGrid, GridLength.Auto, GridLength.Auto, GridLength.Auto);
            lojaGrid.Children.Add(nomeLojaGrid, 0, 0);
            lojaGrid.Children.Add(disponibilizaGrid, 0, 1);
            lojaGrid.Children.Add(opcoesGrid, 0, 2);

            var atencaoLabel = new Label
            {
                Text = "ATENÇÃO",
                TextColor = Color.Black,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var limitacaoLabel = new Label
            {
                Text = "Nossa loja possui limitação de entrega por região, verifique a disponibilidade de entrega para o seu endereço.",
                TextColor = Color.Black,
                FontSize = 15,
                Margin = new Thickness(0, -8, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var avisoStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            avisoStack.Children.Add(atencaoLabel);
            avisoStack.Children.Add(limitacaoLabel);
            var avisoGrid = new Grid();
            avisoGrid.Children.Add(avisoStack);

            Msg_InfoDisponibilidade_Button = new Button
            {
                Text = "VERIFICAR DISPONIBILIDADE",
                TextColor = Color.White
            };
            Msg_InfoDisponibilidade_Button.Clicked += VerificarDisponibilidade_Button_Clicked;
            var verificarGrid = new Grid { HorizontalOptions = LayoutOptions.Center };
            verificarGrid.Children.Add(Msg_InfoDisponibilidade_Button);

            Msg_InfoDisponibilidade_Grid = new Grid
            {
                IsVisible = false,
                Margin = new Thickness(5, 10)
            };
            AdicionarLinhas(Msg_InfoDisponibilidade_Grid, GridLength.Auto, GridLength.Auto);
            Msg_InfoDisponibilidade_Grid.Children.Add(avisoGrid, 0, 0);
            Msg_InfoDisponibilidade_Grid.Children.Add(verificarGrid, 0, 1);

            var infoGrid = new Grid();
            infoGrid.Children.Add(Msg_InfoDisponibilidade_Grid);

            var aceitarButton = new Button
            {
                Text = "ACEITAR E COMEÇAR",
                TextColor = Color.White,
                BackgroundColor = Color.Green
            };
            aceitarButton.Clicked += AceitarComecar_Button_Clicked;
            var aceitarGrid = new Grid();
            aceitarGrid.Children.Add(aceitarButton);

            var fecharToque = new TapGestureRecognizer();
            fecharToque.Tapped += Close_TapGestureRecognizer_Tapped;
            var fecharImage = new Image
            {
                Source = "Close_icon64x.png",
                Margin = new Thickness(5, 5, 8, 5),
                HeightRequest = 40,
                WidthRequest = 40
            };
            var fecharGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 5, 15, 10)
            };
            fecharGrid.GestureRecognizers.Add(fecharToque);
            fecharGrid.Children.Add(fecharImage);
            var fecharContainerGrid = new Grid();
            fecharContainerGrid.Children.Add(fecharGrid);

            var acoesGrid = new Grid { HorizontalOptions = LayoutOptions.Center };
            AdicionarLinhas(acoesGrid, GridLength.Auto, GridLength.Auto);
            acoesGrid.Children.Add(aceitarGrid, 0, 0);
            acoesGrid.Children.Add(fecharContainerGrid, 0, 1);

            var dialogoGrid = new Grid();
            AdicionarLinhas(dialogoGrid, GridLength.Star, GridLength.Auto, GridLength.Star, GridLength.Auto);
            dialogoGrid.Children.Add(new Grid(), 0, 0);
            dialogoGrid.Children.Add(lojaGrid, 0, 1);
            dialogoGrid.Children.Add(infoGrid, 0, 2);
            dialogoGrid.Children.Add(acoesGrid, 0, 3);

            Mensagem_Dialog_Grid = new Grid
            {
                IsVisible = false,
                BackgroundColor = Color.White
            };
            Mensagem_Dialog_Grid.Children.Add(new ScrollView { Content = dialogoGrid });

            var lojaPaginaGrid = new Grid();
            lojaPaginaGrid.Children.Add(selecaoGrid);
            lojaPaginaGrid.Children.Add(Mensagem_Dialog_Grid);

            Children.Add(new ContentPage
            {
                TabIndex = 4,
                BackgroundColor = Color.White,
                Content = lojaPaginaGrid
            });
        }

        /// <summary>
        /// Builds one intro slide: a full image over an arrow icon. A tap anywhere on the slide
        /// advances the carousel. The images are returned through out parameters so the caller can
        /// keep them in fields.
        /// </summary>
        private ContentPage CriarSlide(int indice, string imagem, Thickness margemSetaIos, out Image slideImage, out Image setaImage)
        {
            var toque = new TapGestureRecognizer();
            toque.Tapped += NextPage_TapGestureRecognizer_Tapped;

            var grid = new Grid();
            grid.GestureRecognizers.Add(toque);
            AdicionarLinhas(grid, GridLength.Star, GridLength.Auto);

            slideImage = new Image
            {
                Margin = new Thickness(25),
                Source = imagem
            };
            var slideGrid = new Grid();
            slideGrid.Children.Add(slideImage);
            grid.Children.Add(slideGrid, 0, 0);

            // On iOS the arrow takes the caller's margin. Slides 0 to 2 use a bottom margin of 25
            // and slide 3 uses 20; other platforms use a margin of 8 on all sides.
            setaImage = new Image
            {
                HeightRequest = 32,
                Source = "NextButton_Icon64x.png",
                Margin = MargemPorPlataforma(new Thickness(8), margemSetaIos)
            };
            var setaGrid = new Grid();
            setaGrid.Children.Add(setaImage);
            grid.Children.Add(setaGrid, 0, 1);

            return new ContentPage
            {
                TabIndex = indice,
                BackgroundColor = Color.White,
                Content = grid
            };
        }

        /// <summary>
        /// Builds one styled option card in the store dialog. The minimum-order label is returned
        /// so Button_Clicked can fill its text later.
        /// </summary>
        private Grid CriarOpcaoGrid(string titulo, out Label valorMinimoLabel)
        {
            var tituloLabel = new Label
            {
                Text = titulo,
                FontSize = 17,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var tituloGrid = new Grid();
            tituloGrid.Children.Add(tituloLabel);

            valorMinimoLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.White,
                Margin = new Thickness(0, -3, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var valorMinimoGrid = new Grid();
            valorMinimoGrid.Children.Add(valorMinimoLabel);

            var conteudoGrid = new Grid { Margin = new Thickness(15) };
            AdicionarLinhas(conteudoGrid, GridLength.Auto, GridLength.Auto);
            conteudoGrid.Children.Add(tituloGrid, 0, 0);
            conteudoGrid.Children.Add(valorMinimoGrid, 0, 1);

            var opcaoGrid = new Grid { Style = Recurso("ColorDefaultGrid") };
            opcaoGrid.Children.Add(conteudoGrid);
            return opcaoGrid;
        }

        /// <summary>
        /// Rows are added in the order given, so the row numbers passed to Children.Add must match
        /// that order.
        /// </summary>
        private static void AdicionarLinhas(Grid grid, params GridLength[] alturas)
        {
            foreach (var altura in alturas)
                grid.RowDefinitions.Add(new RowDefinition { Height = altura });
        }

        private static Thickness MargemPorPlataforma(Thickness padrao, Thickness ios)
        {
            return Device.RuntimePlatform == Device.iOS ? ios : padrao;
        }

        private static Style Recurso(string chave)
        {
            // The key must exist in the application resources and hold a Style, or this lookup or
            // cast throws.
            return (Style)Application.Current.Resources[chave];
        }

        /// <summary>
        /// This method is async void and runs from the constructor, so the page shows before the
        /// data arrives. A null or empty result leaves the list as it was.
        /// </summary>
        private async void CarregarFilais()
        {

            var Filiais = await FilialServices.PegarFiliais();
     

            if (Filiais != null && Filiais.Count > 0)
                Filiais_ListView.ItemsSource = Filiais;
        }

        private async void NextPage_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The next page is found from the current position. Tapping slide index 3 scrolls to
            // the store page, and the bounds check stops a scroll past the last child.
            var indice = Children.IndexOf(this.CurrentPage);
            if (indice >= 0 && indice + 1 < Children.Count)
                await carouselPage.ScrollToAsync(Children[indice + 1], ScrollToPosition.End, true);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {

            if (filialEscolhida != null) {
                            
                Filiais_Grid.IsVisible = false;
                Mensagem_Dialog_Grid.IsVisible = true;

                NomeLoja_Label.Text = filialEscolhida.Nome;

                // The default of 1 is used whenever VlMinimo or VlMinimoRetira is null.
                var auxiliarProd = 1;

                // With no delivery minimum, the delivery card is hidden, but its label still
                // receives the text "R$ 1,00".
                if (filialEscolhida.VlMinimo!= null)
                    auxiliarProd = Convert.ToInt32(filialEscolhida.VlMinimo);
                else
                    Entrega_Grid.IsVisible = false;

                if (auxiliarProd == 0)
                    Entrega_Grid.IsVisible = false;

                // The value becomes a whole number, so the text always ends in ",00". For example,
                // 30 gives "Pedido Mínimo R$ 30,00".
                ValorMinimoEntrega_Label .Text = "Pedido Mínimo R$ " + auxiliarProd.ToString() + ",00";



                if (filialEscolhida.VlMinimoRetira != null)
                    auxiliarProd = Convert.ToInt32(filialEscolhida.VlMinimoRetira);
                else
                    auxiliarProd = 1;

                // A pickup minimum of zero hides the pickup card. A null minimum keeps the card
                // visible with the value 1.
                if (auxiliarProd == 0)
                    Retirada_Grid.IsVisible = false;

                ValorMinimoRetirada_Label.Text = "Pedido Mínimo R$ " + auxiliarProd.ToString() + ",00";


                Msg_InfoDisponibilidade_Grid.IsVisible = filialEscolhida.Msg != null;


            }
            else
            {
                Filiais_Grid.IsVisible = true;
                // With no store chosen, the list is revealed and the carousel scrolls back to the
                // current page.
                await carouselPage.ScrollToAsync(this.CurrentPage, ScrollToPosition.Start, true);
            }

        }

        private async void VerificarDisponibilidade_Button_Clicked(object sender, EventArgs e)
        {
            // A stored login key decides the route. With it, the user goes straight to
            // EntregaPage; without it, the login modal opens for the same store.
            var usuario = await SecureStorage.GetAsync(Constants.AppConstants.Keys.ClienteLogado);

            if (usuario != null)
            {
                EntregaPage pgLogin = new EntregaPage(filialEscolhida);
                pgLogin.CarregarPagina();
                // The new page is inserted below this one and this one is popped, so Back does not
                // return to the introduction.
                this.Navigation.InsertPageBefore(pgLogin, this);
                await Navigation.PopAsync();
            }
            else
                await Navigation.PushModalAsync(new LoginUsuarioPopupPage(filialEscolhida), true);


        }

        private async void Close_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Mensagem_Dialog_Grid.IsVisible = false;
            Filiais_Grid.IsVisible = true;

        }

        

        private async void Filiais_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item goes to Apresentacao_LojaPage. If SelectedItem is not a FilialModel,
            // the "as" cast passes null. This page is then replaced in the stack as above.
            this.Navigation.InsertPageBefore(new Apresentacao_LojaPage(((Xamarin.Forms.ListView)(sender)).SelectedItem as FilialModel), this);
            await Navigation.PopAsync();

        }

        private async void AceitarComecar_Button_Clicked(object sender, EventArgs e)
        {
            
            var usuario = await SecureStorage.GetAsync(Constants.AppConstants.Keys.ClienteLogado);


            if (usuario != null)
            {
                // Unlike the availability button, this path checks for a chosen store and shows an
                // alert when there is none.
                if (filialEscolhida != null)
                {
                    EntregaPage pgLogin = new EntregaPage(filialEscolhida);
                    pgLogin.CarregarPagina();
                    this.Navigation.InsertPageBefore(pgLogin, this);
                    await Navigation.PopAsync();
                }
                else
                    await DisplayAlert("Mensagem", "Nenhuma loja foi selecionada.", "Ok");
            }
            else
                await Navigation.PushModalAsync(new LoginUsuarioPopupPage(filialEscolhida), true);

            
        }
    }
}
