using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Mercado
{
    public partial class CadastroCliente_Page : ContentPage
    {
        private Entry Cpf_Entry;
        private Entry NomeCompleto_Entry;
        private Entry DataNascimento_Entry;
        private Entry TelCelular_Entry;
        private Entry TelFixo_Entry;
        private Entry Email_Entry;
        private Label Senha_Titulo_Label;
        private Entry Senha_Entry;
        private Image Olho_Senha_Image;
        private Label SenhaConfirma_Titulo_Label;
        private Entry ConfirmaSenha_Entry;
        private Image Olho_ConfirmarSenha_Image;
        private Switch IsReceberEmail_Switch;
        private Label IsReceberEmail_Label;
        private StackLayout Clube_StackLayout;
        private Switch IsPaticiparClube_Switch;
        private Label PaticiparClube_Label;
        private Label PaticiparClube2_Label;
        private StackLayout TermosUso_Privacidade_Switchs_StackLayout;
        private Switch IsTermosUso_Switch;
        private Label IsTermosUso_Label;
        private Label IsTermosUso2_Label;
        private Switch IsPrivacidade_Switch;
        private Label IsPrivacidade_Label;
        private Label IsPrivacidade2_Label;
        private StackLayout AuxiliaScroll_Container;
        private Button Salvar_Button;
        private Grid Progress_Dialog;
        private ActivityIndicator Load_ActivityIndicator;

        private void InitializeComponent()
        {
            var corPlaceholder = Color.FromRgb(186, 186, 186);
            var margemTitulo = new Thickness(3, 0, 0, -4);
            var margemTituloDeslocada = new Thickness(3, 3, 0, -4);

            // Dados pessoais
            Cpf_Entry = new Entry
            {
                Text = "",
                ClassId = "Cpf",
                Keyboard = Keyboard.Numeric,
                MaxLength = 14,
                IsSpellCheckEnabled = false,
                PlaceholderColor = corPlaceholder,
                FontSize = 14,
                ReturnType = ReturnType.Next
            };
            Cpf_Entry.TextChanged += Cpf_Entry_TextChanged;
            Cpf_Entry.Completed += Entry_Completed;
            Cpf_Entry.Focused += Entry_Focused;
            Cpf_Entry.Unfocused += Entry_Unfocused;

            NomeCompleto_Entry = new Entry
            {
                ClassId = "NomeCompleto",
                MaxLength = 49,
                IsSpellCheckEnabled = true,
                FontSize = 14,
                PlaceholderColor = corPlaceholder,
                ReturnType = ReturnType.Next
            };
            NomeCompleto_Entry.Completed += Entry_Completed;
            NomeCompleto_Entry.Focused += Entry_Focused;
            NomeCompleto_Entry.Unfocused += Entry_Unfocused;

            DataNascimento_Entry = new Entry
            {
                ClassId = "DataNascimento",
                Keyboard = Keyboard.Numeric,
                MaxLength = 10,
                IsSpellCheckEnabled = false,
                PlaceholderColor = corPlaceholder,
                FontSize = 14,
                ReturnType = ReturnType.Next
            };
            DataNascimento_Entry.TextChanged += DataNascimento_Entry_TextChanged;
            DataNascimento_Entry.Completed += Entry_Completed;
            DataNascimento_Entry.Focused += Entry_Focused;
            DataNascimento_Entry.Unfocused += Entry_Unfocused;

            TelCelular_Entry = new Entry
            {
                ClassId = "TelCelular",
                Keyboard = Keyboard.Telephone,
                MaxLength = 15,
                IsSpellCheckEnabled = false,
                PlaceholderColor = corPlaceholder,
                FontSize = 14,
                ReturnType = ReturnType.Next
            };
            TelCelular_Entry.TextChanged += TelCelular_Entry_TextChanged;
            TelCelular_Entry.Completed += Entry_Completed;
            TelCelular_Entry.Focused += Entry_Focused;
            TelCelular_Entry.Unfocused += Entry_Unfocused;

            TelFixo_Entry = new Entry
            {
                Placeholder = "Opcional",
                ClassId = "TelFixo",
                Keyboard = Keyboard.Telephone,
                MaxLength = 14,
                IsSpellCheckEnabled = false,
                PlaceholderColor = corPlaceholder,
                FontSize = 14,
                ReturnType = ReturnType.Next
            };
            TelFixo_Entry.TextChanged += TelFixo_Entry_TextChanged;
            TelFixo_Entry.Completed += Entry_Completed;
            TelFixo_Entry.Focused += Entry_Focused;
            TelFixo_Entry.Unfocused += Entry_Unfocused;

            var dadosPessoaisCabecalho = new StackLayout { HeightRequest = 45, Style = Estilo("ColorDefaultStackLayout") };
            dadosPessoaisCabecalho.Children.Add(CriarCabecalho("Dados Pessoais"));

            var dadosPessoaisCampos = new StackLayout { Margin = new Thickness(5), Orientation = StackOrientation.Vertical };
            dadosPessoaisCampos.Children.Add(CriarTituloCampo("Cpf", margemTitulo));
            dadosPessoaisCampos.Children.Add(Cpf_Entry);
            dadosPessoaisCampos.Children.Add(CriarTituloCampo("Nome completo", margemTitulo));
            dadosPessoaisCampos.Children.Add(NomeCompleto_Entry);
            dadosPessoaisCampos.Children.Add(CriarTituloCampo("Data de nascimento", margemTituloDeslocada));
            dadosPessoaisCampos.Children.Add(DataNascimento_Entry);
            dadosPessoaisCampos.Children.Add(CriarTituloCampo("Celular", margemTituloDeslocada));
            dadosPessoaisCampos.Children.Add(TelCelular_Entry);
            dadosPessoaisCampos.Children.Add(CriarTituloCampo("Telefone fixo", margemTitulo));
            dadosPessoaisCampos.Children.Add(TelFixo_Entry);

            var dadosPessoais = new StackLayout { BackgroundColor = Color.White };
            dadosPessoais.Children.Add(dadosPessoaisCabecalho);
            dadosPessoais.Children.Add(dadosPessoaisCampos);

            // Dados de segurança
            Email_Entry = new Entry
            {
                Text = "",
                ClassId = "Email",
                Keyboard = Keyboard.Email,
                IsSpellCheckEnabled = true,
                PlaceholderColor = corPlaceholder,
                FontSize = 14,
                ReturnType = ReturnType.Next
            };
            Email_Entry.Completed += Entry_Completed;
            Email_Entry.Focused += Entry_Focused;
            Email_Entry.Unfocused += Entry_Unfocused;

            Senha_Titulo_Label = CriarTituloCampo("Senha", margemTitulo);

            Senha_Entry = new Entry
            {
                Placeholder = "Mínimo 8 caracteres",
                ClassId = "Senha",
                IsPassword = true,
                MaxLength = 12,
                IsSpellCheckEnabled = false,
                PlaceholderColor = corPlaceholder,
                FontSize = 14,
                ReturnType = ReturnType.Next
            };
            Senha_Entry.Completed += Entry_Completed;
            Senha_Entry.TextChanged += Senha_Entry_TextChanged;
            Senha_Entry.Focused += Entry_Focused;
            Senha_Entry.Unfocused += Entry_Unfocused;

            Olho_Senha_Image = new Image { Source = ImageSource.FromFile("Olho_Nao_Icon32x.jpg"), HeightRequest = 20 };

            SenhaConfirma_Titulo_Label = CriarTituloCampo("Confirmar senha", margemTitulo);

            ConfirmaSenha_Entry = new Entry
            {
                ClassId = "ConfirmaSenha",
                IsPassword = true,
                MaxLength = 12,
                IsSpellCheckEnabled = false,
                PlaceholderColor = corPlaceholder,
                FontSize = 14,
                ReturnType = ReturnType.Done
            };
            ConfirmaSenha_Entry.Completed += Entry_Completed;
            ConfirmaSenha_Entry.TextChanged += ConfirmaSenha_Entry_TextChanged;
            ConfirmaSenha_Entry.Focused += Entry_Focused;
            ConfirmaSenha_Entry.Unfocused += Entry_Unfocused;

            Olho_ConfirmarSenha_Image = new Image { Source = ImageSource.FromFile("Olho_Nao_Icon32x.jpg"), HeightRequest = 20 };

            IsReceberEmail_Switch = new Switch { IsToggled = true };
            IsReceberEmail_Label = new Label
            {
                Text = "Desejo receber e-mails com ofertas e promoções.",
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14
            };
            var receberEmail = new StackLayout { Orientation = StackOrientation.Horizontal };
            receberEmail.Children.Add(IsReceberEmail_Switch);
            receberEmail.Children.Add(IsReceberEmail_Label);

            IsPaticiparClube_Switch = new Switch();
            IsPaticiparClube_Switch.Toggled += IsPaticiparClube_Switch_Toggled;
            IsPaticiparClube_Switch.IsToggled = false;
            PaticiparClube_Label = CriarTextoAceite("Participar do");
            PaticiparClube2_Label = new Label
            {
                Text = "CLUBE",
                Style = Estilo("ColorDefaultLabel"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            var clubeToque = new TapGestureRecognizer();
            clubeToque.Tapped += PaticiparClube_TapGestureRecognizer_OnTapped;
            PaticiparClube2_Label.GestureRecognizers.Add(clubeToque);
            Clube_StackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, IsVisible = false };
            Clube_StackLayout.Children.Add(IsPaticiparClube_Switch);
            Clube_StackLayout.Children.Add(CriarGradeTexto(PaticiparClube_Label, PaticiparClube2_Label));

            IsTermosUso_Switch = new Switch { IsToggled = false };
            IsTermosUso_Label = CriarTextoAceite("Li e aceito os");
            IsTermosUso2_Label = CriarLink("TERMOS DE USO");

            IsPrivacidade_Switch = new Switch { IsToggled = false };
            IsPrivacidade_Label = CriarTextoAceite("Li e aceito a");
            IsPrivacidade2_Label = CriarLink("POLÍTICA DE PRIVACIDADE");

            TermosUso_Privacidade_Switchs_StackLayout = new StackLayout();
            TermosUso_Privacidade_Switchs_StackLayout.Children.Add(
                CriarLinhaAceite(IsTermosUso_Switch, IsTermosUso_Label, IsTermosUso2_Label, TermosDeUso_TapGestureRecognizer_OnTapped));
            TermosUso_Privacidade_Switchs_StackLayout.Children.Add(
                CriarLinhaAceite(IsPrivacidade_Switch, IsPrivacidade_Label, IsPrivacidade2_Label, Privacidade_TapGestureRecognizer_OnTapped));

            var segurancaCabecalho = new StackLayout { HeightRequest = 45, Style = Estilo("ColorDefaultStackLayout") };
            segurancaCabecalho.Children.Add(CriarCabecalho("Dados de Segurança"));

            var segurancaCampos = new StackLayout { Margin = new Thickness(5), Orientation = StackOrientation.Vertical };
            segurancaCampos.Children.Add(CriarTituloCampo("E-mail", margemTitulo));
            segurancaCampos.Children.Add(Email_Entry);
            segurancaCampos.Children.Add(Senha_Titulo_Label);
            segurancaCampos.Children.Add(CriarGradeSenha(Senha_Entry, Olho_Senha_Image, Senha_IsVisivel_TapGestureRecognizer_OnTapped));
            segurancaCampos.Children.Add(SenhaConfirma_Titulo_Label);
            segurancaCampos.Children.Add(CriarGradeSenha(ConfirmaSenha_Entry, Olho_ConfirmarSenha_Image, ConfirmaSenha_IsVisivel_TapGestureRecognizer_OnTapped));
            segurancaCampos.Children.Add(receberEmail);
            segurancaCampos.Children.Add(Clube_StackLayout);
            segurancaCampos.Children.Add(TermosUso_Privacidade_Switchs_StackLayout);

            AuxiliaScroll_Container = new StackLayout { IsVisible = false, HeightRequest = 180 };

            var seguranca = new StackLayout { Margin = new Thickness(0, 5), BackgroundColor = Color.White };
            seguranca.Children.Add(segurancaCabecalho);
            seguranca.Children.Add(segurancaCampos);
            seguranca.Children.Add(AuxiliaScroll_Container);

            // Área rolável
            var formulario = new StackLayout();
            formulario.Children.Add(dadosPessoais);
            formulario.Children.Add(seguranca);

            var areaRolavel = new Grid();
            Grid.SetRow(areaRolavel, 0);
            areaRolavel.Children.Add(new ScrollView { Content = formulario });

            // Botão salvar
            Salvar_Button = new Button
            {
                Text = "Salvar",
                TextColor = Color.White,
                Style = Estilo("ColorDefaultButton"),
                Margin = PorPlataforma(new Thickness(0), new Thickness(0), new Thickness(0, 0, 0, 15))
            };
            Salvar_Button.Clicked += Salvar_ButtonClicked;

            var areaBotao = new Grid { Style = Estilo("ColorDefaultGrid") };
            Grid.SetRow(areaBotao, 1);
            areaBotao.Children.Add(Salvar_Button);

            var principal = new Grid();
            principal.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            principal.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            principal.Children.Add(areaRolavel);
            principal.Children.Add(areaBotao);

            // Aguarde
            Load_ActivityIndicator = new ActivityIndicator
            {
                IsRunning = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            AbsoluteLayout.SetLayoutBounds(Load_ActivityIndicator, new Rectangle(0.5, 0.5, 100, 100));

            var aguarde = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            aguarde.Children.Add(new Label
            {
                Text = "Aguarde",
                TextColor = Color.Black,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center
            });
            aguarde.Children.Add(Load_ActivityIndicator);

            Progress_Dialog = new Grid
            {
                BackgroundColor = Color.White,
                Opacity = 0.8,
                IsVisible = false
            };
            Progress_Dialog.Children.Add(aguarde);

            var raiz = new Grid();
            raiz.Children.Add(principal);
            raiz.Children.Add(Progress_Dialog);

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            Registrar(nameScope, "Cpf_Entry", Cpf_Entry);
            Registrar(nameScope, "NomeCompleto_Entry", NomeCompleto_Entry);
            Registrar(nameScope, "DataNascimento_Entry", DataNascimento_Entry);
            Registrar(nameScope, "TelCelular_Entry", TelCelular_Entry);
            Registrar(nameScope, "TelFixo_Entry", TelFixo_Entry);
            Registrar(nameScope, "Email_Entry", Email_Entry);
            Registrar(nameScope, "Senha_Titulo_Label", Senha_Titulo_Label);
            Registrar(nameScope, "Senha_Entry", Senha_Entry);
            Registrar(nameScope, "Olho_Senha_Image", Olho_Senha_Image);
            Registrar(nameScope, "SenhaConfirma_Titulo_Label", SenhaConfirma_Titulo_Label);
            Registrar(nameScope, "ConfirmaSenha_Entry", ConfirmaSenha_Entry);
            Registrar(nameScope, "Olho_ConfirmarSenha_Image", Olho_ConfirmarSenha_Image);
            Registrar(nameScope, "IsReceberEmail_Switch", IsReceberEmail_Switch);
            Registrar(nameScope, "IsReceberEmail_Label", IsReceberEmail_Label);
            Registrar(nameScope, "Clube_StackLayout", Clube_StackLayout);
            Registrar(nameScope, "IsPaticiparClube_Switch", IsPaticiparClube_Switch);
            Registrar(nameScope, "PaticiparClube_Label", PaticiparClube_Label);
            Registrar(nameScope, "PaticiparClube2_Label", PaticiparClube2_Label);
            Registrar(nameScope, "TermosUso_Privacidade_Switchs_StackLayout", TermosUso_Privacidade_Switchs_StackLayout);
            Registrar(nameScope, "IsTermosUso_Switch", IsTermosUso_Switch);
            Registrar(nameScope, "IsTermosUso_Label", IsTermosUso_Label);
            Registrar(nameScope, "IsTermosUso2_Label", IsTermosUso2_Label);
            Registrar(nameScope, "IsPrivacidade_Switch", IsPrivacidade_Switch);
            Registrar(nameScope, "IsPrivacidade_Label", IsPrivacidade_Label);
            Registrar(nameScope, "IsPrivacidade2_Label", IsPrivacidade2_Label);
            Registrar(nameScope, "AuxiliaScroll_Container", AuxiliaScroll_Container);
            Registrar(nameScope, "Salvar_Button", Salvar_Button);
            Registrar(nameScope, "Progress_Dialog", Progress_Dialog);
            Registrar(nameScope, "Load_ActivityIndicator", Load_ActivityIndicator);

            NavigationPage.SetBackButtonTitle(this, "");
            BackgroundColor = Color.White;
            Title = "Cadastrar-se";
            Content = raiz;
        }

        private static void Registrar(INameScope escopo, string nome, Element elemento)
        {
            escopo.RegisterName(nome, elemento);
            if (elemento.StyleId == null)
            {
                elemento.StyleId = nome;
            }
        }

        private Style Estilo(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out object valor))
            {
                return (Style)valor;
            }
            return (Style)Application.Current.Resources[chave];
        }

        private static Thickness PorPlataforma(Thickness android, Thickness uwp, Thickness ios)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.UWP:
                    return uwp;
                case Device.iOS:
                    return ios;
                default:
                    return default(Thickness);
            }
        }

        private static Label CriarCabecalho(string texto)
        {
            return new Label
            {
                Text = texto,
                FontSize = 16,
                Margin = new Thickness(5, 0),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }

        private static Label CriarTituloCampo(string texto, Thickness margemIos)
        {
            return new Label
            {
                Text = texto,
                FontSize = 13,
                TextColor = Color.Gray,
                Margin = PorPlataforma(new Thickness(3, 0, 0, -8), new Thickness(3, 0, 0, -8), margemIos)
            };
        }

        private static Label CriarTextoAceite(string texto)
        {
            return new Label
            {
                Text = texto,
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14
            };
        }

        private static Label CriarLink(string texto)
        {
            return new Label
            {
                Text = texto,
                TextColor = Color.Blue,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
        }

        private static Grid CriarGradeSenha(Entry campo, Image olho, EventHandler aoTocarOlho)
        {
            var grade = new Grid();
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var campoGrade = new Grid();
            Grid.SetColumn(campoGrade, 0);
            campoGrade.Children.Add(campo);
            grade.Children.Add(campoGrade);

            var olhoGrade = new Grid();
            Grid.SetColumn(olhoGrade, 1);
            var toque = new TapGestureRecognizer();
            toque.Tapped += aoTocarOlho;
            olhoGrade.GestureRecognizers.Add(toque);
            olhoGrade.Children.Add(olho);
            grade.Children.Add(olhoGrade);

            var espaco = new Grid();
            Grid.SetColumn(espaco, 2);
            grade.Children.Add(espaco);

            return grade;
        }

        private static Grid CriarGradeTexto(Label texto, Label destaque)
        {
            var grade = new Grid();
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var textoGrade = new Grid();
            Grid.SetColumn(textoGrade, 0);
            textoGrade.Children.Add(texto);
            grade.Children.Add(textoGrade);

            var destaqueGrade = new Grid();
            Grid.SetColumn(destaqueGrade, 1);
            destaqueGrade.Children.Add(destaque);
            grade.Children.Add(destaqueGrade);

            return grade;
        }

        private static StackLayout CriarLinhaAceite(Switch chave, Label texto, Label link, EventHandler aoTocar)
        {
            var grade = CriarGradeTexto(texto, link);
            var toque = new TapGestureRecognizer();
            toque.Tapped += aoTocar;
            grade.GestureRecognizers.Add(toque);

            var linha = new StackLayout { Orientation = StackOrientation.Horizontal };
            linha.Children.Add(chave);
            linha.Children.Add(grade);
            return linha;
        }
    }
}
