/*
 * Handles the main page's search bar and its product dialog. A submitted search is checked for
 * connection and length. GerenciaPesquisaNormalOuPorDepartamento then asks GerenciaPesquisa
 * whether the term names a known department or group. A department match opens through the side
 * menu and a group match through main.OpenSubGrupo; either way the page title and
 * AppData.produtoGridControl are set and the groups are reloaded. No match falls back to the plain
 * Pesquisar, and recognized terms are posted to the server as search history. The dialog part
 * wires tap handlers on its images, shares the product link and toggles the favorite flag, keeping
 * produto.IsFavorito and the star icon in step.
 */
using Mercado.Interfaces;
using Mercado.Models;
using Plugin.Connectivity;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class MainPage : ContentPage
    {
        #region MAIN
        /// <summary>
        /// Keeps one department cell highlighted at a time. Departamento_viewCell and
        /// NomeDepartamento hold the cell and label from the previous tap. That cell is restored to
        /// a white background with gray, normal, 14pt text before the tapped cell gets the
        /// highlight color and bold, white, 15pt text.
        /// </summary>
        private void Departamento_ViewCell_Tapped(object sender, EventArgs e)
        {
            #region Deseleciona
            // Null on the first tap, when nothing is highlighted yet, so there is nothing to
            // restore.
            if (Departamento_viewCell != null)
            {
                Departamento_viewCell.View.BackgroundColor = Color.White;
                NomeDepartamento.FontAttributes = FontAttributes.None;
                NomeDepartamento.TextColor = Color.Gray;
                NomeDepartamento.FontSize = 14;
            }
            #endregion

            #region Seleciona
            Departamento_viewCell = ((ViewCell)sender);
            Departamento_viewCell.View.BackgroundColor = Stylesheet.DefaultBackgroundColor;
            // The label is found by name inside the tapped cell and kept in the field so the next
            // tap can restore it.
            NomeDepartamento = Departamento_viewCell.FindByName<Label>("NomeDepartamento");
            NomeDepartamento.FontAttributes = FontAttributes.Bold;
            NomeDepartamento.TextColor = Color.White;
            NomeDepartamento.FontSize = 15;
            #endregion
        }
        /// <summary>
        /// Hooks tap commands onto the dialog images and the search back button. The new thread
        /// only posts the work back to the UI thread, so the recognizers are added on the main
        /// thread after this method has returned. GestureRecognizers.Add appends, so each call adds
        /// one more recognizer to every view, and a tap then runs every command attached so far.
        /// </summary>
        private void SetEventLabels()
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    BackButtom_Dialog_Image.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => EscondeDialog_OnImageClicked()) });
                    CompartilhaProduto_Dialog_Image.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => CompartilhaProduto_OnImageClicked()) });
                    FavoritoProduto_Dialog_Image.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => FavoritoProduto_OnImageClicked()) });
                    DeletaProduto_Dialog_Image.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => RemoveProduto_OnImageClicked()) });

                    //SearchBar
                    BackButton_Pesquisa_StackLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => HideSearchControl()) });
                    
                });
            })
            { IsBackground = true }.Start();
        }
        #endregion

        #region Components tapped
        /// <summary>
        /// Shares a link to the product page, built from StorageEmpresa.SiteUrl and the generic and
        /// company ids of the current produto. For example, site S with ids 10 and 25 gives
        /// S/Produto?codProduto=10&amp;codProdutoEmpresa=25. An exception from ShareItem becomes an
        /// alert. With no connection nothing is shared and the connection alert is shown instead.
        /// </summary>
        private async void CompartilhaProduto_OnImageClicked()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    await new ShareItem().ShareUri(string.Format("{0}/Produto?codProduto={1}&codProdutoEmpresa={2}", StorageEmpresa.SiteUrl, produto.IdProdutoGenerico, produto.IdProdEmpresa));
                }
                catch (System.Exception ex)
                {
                    await DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar o mecanismo de compartilhamento.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }
        
        /// <summary>
        /// Star tap in the product dialog. A user with an empty UserID is sent to the user page
        /// through the side menu, or gets an alert when the menu doesn't exist. For a signed-in
        /// user with a positive company product id, a product that is already a favorite goes to
        /// the confirm-and-remove flow. Otherwise the add request is made and the local flag and
        /// icon switch right after the call. The alerts here are not awaited.
        /// </summary>
        private void FavoritoProduto_OnImageClicked()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (StorageUsuario.UserID == string.Empty)
                {
                    if (CategoriasMasterDetailPageMaster.menuLateral != null)
                        CategoriasMasterDetailPageMaster.menuLateral.GerenciaUsuarioToSendPage();
                    else
                        DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar o recurso solicitado.", "ok");
                }
                else
                {
                    if (produto.IdProdEmpresa > 0)
                    {

                        if (produto.IsFavorito)
                        {
                            RemoverFavoritosOnAlertYesNoClicked();
                            // This return is required. RemoverFavoritosOnAlertYesNoClicked is
                            // async void and flips the flag itself after confirmation. Falling
                            // through would call AdicionarFavoritos_Server and flip the flag at
                            // once, before the user has answered.
                            return;
                        }

                        AdicionarFavoritos_Server(GetProdutoFavoritoDC());

                        // SetIconFavorito reads the flag, so it must run after the flip, as it
                        // does here.
                        produto.IsFavorito = !produto.IsFavorito;
                        SetIconFavorito();
                    }
                    else
                    {
                        // A zero or negative IdProdEmpresa is not sent. The alert's wording
                        // follows the current flag: "adicionar ... aos" when the product is not a
                        // favorite, "remover ... dos" when it is.
                        DisplayAlert(StorageEmpresa.NomeLoja, string.Format("Não foi possível {0} o produto {1} favoritos.\nTente novamente mais tarde."
                            , (produto.IsFavorito ? "remover" : "adicionar"), (produto.IsFavorito ? "dos" : "aos")), "Ok");
                    }
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }
        /// <summary>
        /// Asks for confirmation, naming the product. On "Sim" the flag and icon change first, then
        /// the removal request goes out with the same user and product ids. On "Não" nothing
        /// changes. Offline, the connection alert replaces the question.
        /// </summary>
        private async void RemoverFavoritosOnAlertYesNoClicked()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (await DisplayAlert("Remover produto", string.Format("Deseja Remover o produto {0} da sua lista de favoritos?", produto.NomeProduto), "Sim", "Não"))
                {
                    produto.IsFavorito = !produto.IsFavorito;
                    SetIconFavorito();

                    RemoverFavoritos_Server(GetProdutoFavoritoDC());
                }
                return;
            }

            await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }
        /// <summary>
        /// Builds the request body for both add and remove. int.Parse throws on a UserID that isn't
        /// numeric. Both callers are reached only after FavoritoProduto_OnImageClicked has ruled
        /// out an empty UserID.
        /// </summary>
        private DCProdutoFavorito GetProdutoFavoritoDC()
        {
            return new DCProdutoFavorito
            {
                IdUsuario = int.Parse(StorageUsuario.UserID),
                IdProdutoEmpresa = produto.IdProdEmpresa
            };
        }
        /// <summary>
        /// Picks the marked or unmarked star from produto.IsFavorito. Call it after every change to
        /// the flag so the icon and the state agree.
        /// </summary>
        private void SetIconFavorito()
        {
            if (produto.IsFavorito)
                FavoritoProduto_Dialog_Image.Source = "Favorito_Marcado_Icon64x.png";
            else
                FavoritoProduto_Dialog_Image.Source = "Favorito_Desmarcado_Icon64x.png";
        }
        #endregion

        #region Componets
        /// <summary>
        /// Shows or hides the product info dialog. IsDialogVisible reads back the same IsVisible
        /// flag.
        /// </summary>
        public void ShowDialogProduto(bool isVisible)
        {
            Dialog_infoProduto.IsVisible = isVisible;
        }
        private bool IsDialogVisible()
        {
            return Dialog_infoProduto.IsVisible;
        }
        #endregion

        #region Pesquisa
        /// <summary>
        /// Search button handler. Empty or whitespace-only text is ignored without a message. Text
        /// that trims to 1 or 2 characters gets a warning: " ab " is refused, while "pão" (3
        /// characters) is searched. Offline, only the connection alert appears.
        /// </summary>
        private void Pesquisa_SearchButtonPressed(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (!string.IsNullOrWhiteSpace(Pesquisa_SearchBar.Text))
                {
                    if (Pesquisa_SearchBar.Text.Trim().Length > 2)
                    {
                        // As in SetEventLabels, the thread only posts back to the UI thread.
                        // Suggestions are turned off and then the search is routed, in that order,
                        // after the handler has returned.
                        new Thread(() =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DesativaSugestaoTemporariamenteParaRealizarPequisa();

                                GerenciaPesquisaNormalOuPorDepartamento();

                            });
                        })
                        .Start();
                    }
                    else
                        DisplayAlert("Atenção", "Palavra muito pequena para pesquisar!\nDigite uma palavra maior.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }
        /// <summary>
        /// Posts a searched term as history, tagged with the company id and the device type from
        /// FinalizaPedido_Page.GetTipoDispositivo. UploadStringAsync starts the POST and returns
        /// without waiting for a reply. Any exception inside the block is swallowed, so a history
        /// failure never reaches the search. Nothing is sent when offline.
        /// </summary>
        private void SavarHistoricoDePesquisa(string termoPesquisado)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // The URL is read from the current http instance, which is replaced a
                            // few lines below, so it comes from the previous BaseServer.
                            string webReqUrlPOST = http.GetUrl("Produtos.svc/SalvarTermoPesquisado");

                            DCPesquisa pesquisa = new DCPesquisa
                            {
                                CodEmpresa = StorageEmpresa.IdEmpresa,
                                TermoPesquisa = termoPesquisado,
                                Plataforma = FinalizaPedido_Page.GetTipoDispositivo()
                            };

                            string json = JsonManager.PostSerialize("pesquisa", pesquisa, typeof(DCPesquisa));

                            //Inicia um segundo canal de comunicação
                            http = new BaseServer();
                            // The field http now holds a fresh BaseServer whose POST client
                            // carries this upload. Any later use of http elsewhere in the page
                            // gets this new instance.
                            http.CreateWebClientPOST();
                            http.proxy.UploadStringAsync(new Uri(webReqUrlPOST), "POST", json);
                        }
                        catch (System.Exception)
                        {

                        }
                    });
                })
                .Start();
            }
        }
        /// <summary>
        /// Routes the search term. The term is matched against departments and groups only when
        /// Storage.CodigoDepartamento is 0; otherwise the plain Pesquisar runs. The else-if chain
        /// below is a priority order, and the first GerenciaPesquisa check that matches wins.
        /// Reordering it changes which page opens for a term that hits two checks. Any exception,
        /// even one thrown partway through opening a page, ends in Pesquisar.
        /// </summary>
        private void GerenciaPesquisaNormalOuPorDepartamento()
        {
            try
            {
                if (Storage.CodigoDepartamento == 0)
                {
                    GerenciaPesquisa interligadorDepartamento = new GerenciaPesquisa(Pesquisa_SearchBar.Text);

                    // Exact match on the upper-cased text, with no trim. "arroz" and "Arroz" go
                    // straight to the plain search before any group check, while "arroz " with a
                    // trailing space goes through the chain.
                    if (Pesquisa_SearchBar.Text.ToUpper() == "ARROZ")
                        Pesquisar();

                    else if (interligadorDepartamento.PorDepartamentoAcougue())
                        Pesquisar_PorDepartamento_Acougue();
                    else if (interligadorDepartamento.PorGrupoAcougueBovino())
                        Pesquisar_PorGrupo_Bovino();
                    else if (interligadorDepartamento.PorGrupoAcougueSuino())
                        Pesquisar_PorGrupo_Suino();

                    else if (interligadorDepartamento.PorDepartamento_Bazar())
                        Pesquisar_PorDepartamento_Bazar();
                    else if (interligadorDepartamento.PorGrupo_Jardinagem())
                        Pesquisa_PorGrupo_Jardinagem();
                    else if (interligadorDepartamento.PorGrupo_Churrasco())
                        Pesquisa_PorGrupo_Churrasco();

                    else if (interligadorDepartamento.PorGrupo_Refrigerantes())
                        Pesquisar_PorGrupo_Refrigerantes();
                    else if (interligadorDepartamento.PorGrupo_Cerveja())
                        Pesquisar_PorGrupo_Cerveja();
                    else if (interligadorDepartamento.PorGrupo_Sorvete())
                        Pesquisar_PorGrupo_Sorvetes();

                    else if (interligadorDepartamento.PorGrupo_Bomboniere())
                        Pesquisa_PorGrupo_Bomboniere();
                    else if (interligadorDepartamento.PorGrupo_LeiteCondensado())
                        Pesquisa_PorGrupo_LeiteCondensado();
                    else if (interligadorDepartamento.PorGrupo_CremeDeLeite())
                        Pesquisa_PorGrupo_CremeDeLeite();

                    else if (interligadorDepartamento.PorGrupo_Leite())
                        Pesquisar_PorGrupo_Leite();
                    else if (interligadorDepartamento.PorGrupo_IogurteBebidaLactea())
                        Pesquisar_PorGrupo_IogurteBebidaLactea();
                    else if (interligadorDepartamento.PorGrupo_Queijo())
                        Pesquisar_PorGrupo_Queijos();
                    else if (interligadorDepartamento.PorGrupo_Margarina())
                        Pesquisar_PorGrupo_Margarina();
                    else if (interligadorDepartamento.PorGrupo_Requeijao())
                        Pesquisar_PorGrupo_Requeijao();

                    else if (interligadorDepartamento.PorDepartamentoHigieneBeleza())
                        Pesquisar_PorDepartamento_HigieneBeleza();
                    else if (interligadorDepartamento.PorGrupo_Sabonetes())
                        Pesquisar_PorGrupo_Sabonetes();
                    else if (interligadorDepartamento.PorGrupo_CremeDental())
                        Pesquisar_PorGrupo_CremeDental();
                    else if (interligadorDepartamento.PorGrupo_PapelHigienico())
                        Pesquisar_PorGrupo_PapelHigienico();

                    else if (interligadorDepartamento.PorDepartamentoHortifruti())
                        PesquisaPorDepartamentoHortifruti(interligadorDepartamento.IndexPalavraEncontrada);

                    else if (interligadorDepartamento.PorDepartamento_Infantil())
                        Pesquisar_PorDepartamento_Infantil();

                    else if (interligadorDepartamento.PorDepartamento_Limpeza())
                        Pesquisar_PorDepartamento_Limpeza();
                    else if (interligadorDepartamento.PorGrupo_LavaRoupas())
                        Pesquisar_PorGrupo_LavaRoupas();
                    else if (interligadorDepartamento.PorGrupo_Amaciante())
                        Pesquisar_PorGrupo_Amaciante();
                    else if (interligadorDepartamento.PorGrupo_Detergente())
                        Pesquisar_PorGrupo_Detergente();
                    else if (interligadorDepartamento.PorGrupo_Alcool())
                        Pesquisa_PorGrupo_AlcoolRemovedores();
                    else if (interligadorDepartamento.PorGrupo_Desinfetante())
                        Pesquisar_PorGrupo_Desinfetante();

                    else if (interligadorDepartamento.PorDepartamento_MerceariaAlimentos())
                        Pesquisar_PorDepartamento_MerceariaAlimentos();
                    else if (interligadorDepartamento.PorGrupo_Feijao())
                        Pesquisar_PorGrupo_Feijao();
                    else if (interligadorDepartamento.PorGrupo_Acucar())
                        Pesquisar_PorGrupo_Acucar();
                    else if (interligadorDepartamento.PorGrupo_CafeCha())
                        Pesquisar_PorGrupo_CafeCha();
                    else if (interligadorDepartamento.PorGrupo_Macarrao())
                        Pesquisar_PorGrupo_Macarrao();
                    else if (interligadorDepartamento.PorGrupo_OleoAzeite())
                        Pesquisar_PorGrupo_OleoAzeite();
                    else if (interligadorDepartamento.PorGrupo_Achocolatado())
                        Pesquisar_PorGrupo_Achocolatado();
                    else if (interligadorDepartamento.PorGrupo_MolhoTomate())
                        Pesquisar_PorGrupo_MolhoTomate();
                    else if (interligadorDepartamento.PorGrupo_Orientais())
                        Pesquisar_PorGrupo_Orientais();

                    else if (interligadorDepartamento.PorDepartamentoPadaria())
                        Pesquisar_PorDepartamento_Padaria();
                    else
                        Pesquisar();

                    //guarda o produto pesquisado
                    if (interligadorDepartamento.IsTermoEncontrado)
                    {
                        // History is saved only for terms GerenciaPesquisa recognized, after the
                        // page for them has been opened. The saved text is its TermoPesquisa, and
                        // plain fallback searches are never recorded.
                        SavarHistoricoDePesquisa(interligadorDepartamento.TermoPesquisa);
                    }
                }
                else
                {
                    // A non-zero CodigoDepartamento skips all matching, so the term is searched as
                    // typed.
                    Pesquisar();
                }
            }
            catch (Exception ex)
            {
                Pesquisar();
            }
        }

        #region Açougue
        /// <summary>
        /// Shared by the Açougue department and group searches. The chained assignment puts the
        /// same name in the page title and in produtoGridControl.Nomegrupo, and the department is
        /// set to 16.
        /// </summary>
        private void Modelo_PorDepartamento_Acougue()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Açougue";
            AppData.produtoGridControl.IdDepartamento = 16;
        }
        /// <summary>
        /// Department-level search, used the same way by Bazar, Higiene e Beleza, Infantil, Limpeza
        /// and Mercearia. It runs only while the side menu exists; otherwise the search does
        /// nothing at all. The Modelo helper must run first because AbreDepartamento is passed the
        /// id and name it has just stored. RecuperarGrupos_Web then reloads the groups.
        /// </summary>
        private void Pesquisar_PorDepartamento_Acougue()
        {
            if (CategoriasMasterDetailPageMaster.menuLateral != null)
            {
                Modelo_PorDepartamento_Acougue();
                CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(AppData.produtoGridControl.IdDepartamento, AppData.produtoGridControl.Nomegrupo);
                RecuperarGrupos_Web();
            }
        }
        /// <summary>
        /// Group-level search pattern used by every group below. It needs main; if main is null
        /// nothing happens. It opens group 20 "Carnes Bovinas" first, then sets the parent
        /// department's title and id (16 here), then reloads the groups.
        /// </summary>
        private void Pesquisar_PorGrupo_Bovino()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 20, NomeGrupo = "Carnes Bovinas" });
                Modelo_PorDepartamento_Acougue();
                RecuperarGrupos_Web();
            }
        }
        /// <summary>
        /// Same pattern with group 22 "Carnes Suínas" under department 16.
        /// </summary>
        private void Pesquisar_PorGrupo_Suino()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 22, NomeGrupo = "Carnes Suínas" });
                Modelo_PorDepartamento_Acougue();
                RecuperarGrupos_Web();
            }
        }
        #endregion
        #region Bazar
        /// <summary>
        /// Bazar counterpart of the Açougue helper, with department 22.
        /// </summary>
        private void Modelo_PorDepartamento_Bazar()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Bazar";
            AppData.produtoGridControl.IdDepartamento = 22;
        }
        /// <summary>
        /// Same flow as the Açougue department search, with department 22.
        /// </summary>
        private void Pesquisar_PorDepartamento_Bazar()
        {
            if (CategoriasMasterDetailPageMaster.menuLateral != null)
            {
                Modelo_PorDepartamento_Bazar();
                CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(AppData.produtoGridControl.IdDepartamento, AppData.produtoGridControl.Nomegrupo);
                RecuperarGrupos_Web();
            }
        }
        /// <summary>
        /// Group 211 "Jardinagem", filed under Bazar.
        /// </summary>
        private void Pesquisa_PorGrupo_Jardinagem()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 211, NomeGrupo = "Jardinagem" });
                Modelo_PorDepartamento_Bazar();
                RecuperarGrupos_Web();
            }
        }
        /// <summary>
        /// Group 152 "Churrasco" also sits under Bazar, so a barbecue search titles the page Bazar
        /// rather than Açougue.
        /// </summary>
        private void Pesquisa_PorGrupo_Churrasco()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 152, NomeGrupo = "Churrasco" });
                Modelo_PorDepartamento_Bazar();
                RecuperarGrupos_Web();
            }
        }
        #endregion

        #region Bebidas
        /// <summary>
        /// Department 20. Only the Refrigerantes group search uses it.
        /// </summary>
        private void Modelo_PorDepartamento_Bebidas()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Bebidas";
            AppData.produtoGridControl.IdDepartamento = 20;
        }
        private void Pesquisar_PorGrupo_Refrigerantes()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 97, NomeGrupo = "Refrigerantes" });
                Modelo_PorDepartamento_Bebidas();
                RecuperarGrupos_Web();
            }
        }

        /// <summary>
        /// A separate department, 14, for alcoholic drinks. Cerveja (group 50) titles the page
        /// "Bebidas alcoólicas", while Refrigerantes (group 97) uses "Bebidas" and department 20.
        /// </summary>
        private void Modelo_PorDepartamento_BebidasAlcoolicas()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Bebidas alcoólicas";
            AppData.produtoGridControl.IdDepartamento = 14;
        }
        private void Pesquisar_PorGrupo_Cerveja()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 50, NomeGrupo = "Cervejas" });
                Modelo_PorDepartamento_BebidasAlcoolicas();
                RecuperarGrupos_Web();
            }
        }
        #endregion

        #region Congelados
        /// <summary>
        /// Department 12. Only Sorvetes, group 34, reaches it.
        /// </summary>
        private void Modelo_PorDepartamento_Congelados()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Congelados";
            AppData.produtoGridControl.IdDepartamento = 12;
        }
        private void Pesquisar_PorGrupo_Sorvetes()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 34, NomeGrupo = "Sorvetes" });
                Modelo_PorDepartamento_Congelados();
                RecuperarGrupos_Web();
            }
        }
        #endregion

        #region Doces e Sobremesas
        /// <summary>
        /// Department 17, shared by Bomboniere (92), Leites Condensados (120) and Cremes de Leite
        /// (121).
        /// </summary>
        private void Modelo_PorDepartamento_DocesSobremesas()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Doces e Sobremesas";
            AppData.produtoGridControl.IdDepartamento = 17;
        }
        private void Pesquisa_PorGrupo_Bomboniere()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 92, NomeGrupo = "Bomboniere" });
                Modelo_PorDepartamento_DocesSobremesas();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisa_PorGrupo_LeiteCondensado()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 120, NomeGrupo = "Leites Condensados" });
                Modelo_PorDepartamento_DocesSobremesas();
                RecuperarGrupos_Web();
            }
        }
        /// <summary>
        /// Creme de leite opens here under Doces e Sobremesas, not under Frios e Laticínios.
        /// </summary>
        private void Pesquisa_PorGrupo_CremeDeLeite()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 121, NomeGrupo = "Cremes de Leite" });
                Modelo_PorDepartamento_DocesSobremesas();
                RecuperarGrupos_Web();
            }
        }
        #endregion

        #region Frios e Laticínios
        /// <summary>
        /// Department 13, shared by the five dairy groups below: Leites 30, Queijos 31, Manteigas e
        /// Margarinas 116, Requeijões 58 and Iogurtes 57.
        /// </summary>
        private void Modelo_PorDepartamento_FriosLaticineos()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Frios e Laticínios";
            AppData.produtoGridControl.IdDepartamento = 13;
        }
        /// <summary>
        /// In the routing chain, Leite is checked after Leite Condensado and Creme de Leite. A term
        /// that also hits those checks therefore opens the Doces e Sobremesas group instead.
        /// </summary>
        private void Pesquisar_PorGrupo_Leite()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 30, NomeGrupo = "Leites" });
                Modelo_PorDepartamento_FriosLaticineos();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_Queijos()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 31, NomeGrupo = "Queijos" });
                Modelo_PorDepartamento_FriosLaticineos();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_Margarina()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 116, NomeGrupo = "Manteigas e Margarinas" });
                Modelo_PorDepartamento_FriosLaticineos();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_Requeijao()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 58, NomeGrupo = "Requeijões" });
                Modelo_PorDepartamento_FriosLaticineos();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_IogurteBebidaLactea()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 57, NomeGrupo = "Iogurtes e Bebidas Lácteas" });
                Modelo_PorDepartamento_FriosLaticineos();
                RecuperarGrupos_Web();
            }
        }
        #endregion

        #region Higiene e Beleza
        /// <summary>
        /// Department 8, shared by the Higiene e Beleza department search and its three groups.
        /// </summary>
        private void Modelo_PorDepartamento_HigieneBeleza()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Higiene e Beleza";
            AppData.produtoGridControl.IdDepartamento = 8;
        }
        /// <summary>
        /// Checked before its three group searches in the routing chain, so a term matching both
        /// the department and a group opens the whole department.
        /// </summary>
        private void Pesquisar_PorDepartamento_HigieneBeleza()
        {
            if (CategoriasMasterDetailPageMaster.menuLateral != null)
            {
                Modelo_PorDepartamento_HigieneBeleza();
                CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(AppData.produtoGridControl.IdDepartamento, AppData.produtoGridControl.Nomegrupo);
                RecuperarGrupos_Web();
            }
        }

        private void Pesquisar_PorGrupo_Sabonetes()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 69, NomeGrupo = "Sabonetes em Barra" });
                Modelo_PorDepartamento_HigieneBeleza();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_CremeDental()
        {
            if (main != null)
            {
                // Creme dental maps to the broader group 67, "Higiene Bucal".
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 67, NomeGrupo = "Higiene Bucal" });
                Modelo_PorDepartamento_HigieneBeleza();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_PapelHigienico()
        {
            if (main != null)
            {
                // Papel higiênico, group 68, stays under Higiene e Beleza rather than Limpeza.
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 68, NomeGrupo = "Papéis Higiênicos" });
                Modelo_PorDepartamento_HigieneBeleza();
                RecuperarGrupos_Web();
            }
        }
        #endregion

        #region Hortifrutigranjeiros
        /// <summary>
        /// Unlike the other searches, the page state is set inline, and the group comes from
        /// IndexPalavraEncontrada, the position GerenciaPesquisa reports for the matched word.
        /// Indexes pair up: 0–1 Frutas (6), 2–3 Verduras (13), 4–5 Legumes (11), 6–7 Ovos (18). For
        /// example, index 5 opens Legumes, and a negative index also takes the first branch. Above
        /// 7, the whole department 2 opens through the side menu, and RecuperarGrupos_Web is not
        /// called on that path.
        /// </summary>
        private void PesquisaPorDepartamentoHortifruti(int IndexPalavraEncontrada)
        {
            if (CategoriasMasterDetailPageMaster.menuLateral != null)
            {
                this.Title = "Hortifruti";
                AppData.produtoGridControl.Nomegrupo = "Hortifruti";
                AppData.produtoGridControl.IdDepartamento = 2;

                if (IndexPalavraEncontrada <= 7)
                {
                    if (IndexPalavraEncontrada <= 1)
                        main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 6, NomeGrupo = "Frutas" });
                    else if (IndexPalavraEncontrada == 2 || IndexPalavraEncontrada == 3)
                        main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 13, NomeGrupo = "Verduras" });
                    else if (IndexPalavraEncontrada == 4 || IndexPalavraEncontrada == 5)
                        main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 11, NomeGrupo = "Legumes" });
                    else if (IndexPalavraEncontrada == 6 || IndexPalavraEncontrada == 7)
                        main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 18, NomeGrupo = "Ovos" });

                    RecuperarGrupos_Web();
                }
                else
                {
                    CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(AppData.produtoGridControl.IdDepartamento, AppData.produtoGridControl.Nomegrupo);
                }
            }
        }
        #endregion

        #region Infantil
        /// <summary>
        /// Department 23. It has a department search only, with no group searches.
        /// </summary>
        private void Modelo_PorDepartamento_Infantil()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Infantil";
            AppData.produtoGridControl.IdDepartamento = 23;
        }
        private void Pesquisar_PorDepartamento_Infantil()
        {
            if (CategoriasMasterDetailPageMaster.menuLateral != null)
            {
                Modelo_PorDepartamento_Infantil();
                CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(AppData.produtoGridControl.IdDepartamento, AppData.produtoGridControl.Nomegrupo);
                RecuperarGrupos_Web();
            }
        }
        #endregion

        #region Limpeza
        /// <summary>
        /// Department 9, shared by the Limpeza department search and five groups: Lava Roupas 127,
        /// Amaciantes 126, Detergentes 113, Álcoois e Removedores 111 and Desinfetantes 130.
        /// </summary>
        private void Modelo_PorDepartamento_Limpeza()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Limpeza";
            AppData.produtoGridControl.IdDepartamento = 9;
        }
        /// <summary>
        /// Checked before its groups in the routing chain, so a department match wins over any of
        /// them.
        /// </summary>
        private void Pesquisar_PorDepartamento_Limpeza()
        {
            if (CategoriasMasterDetailPageMaster.menuLateral != null)
            {
                Modelo_PorDepartamento_Limpeza();
                CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(AppData.produtoGridControl.IdDepartamento, AppData.produtoGridControl.Nomegrupo);
                RecuperarGrupos_Web();
            }
        }

        private void Pesquisar_PorGrupo_LavaRoupas()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 127, NomeGrupo = "Lava Roupas" });
                Modelo_PorDepartamento_Limpeza();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_Amaciante()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 126, NomeGrupo = "Amaciantes" });
                Modelo_PorDepartamento_Limpeza();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_Detergente()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 113, NomeGrupo = "Detergentes" });
                Modelo_PorDepartamento_Limpeza();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_Desinfetante()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 130, NomeGrupo = "Desinfetantes" });
                Modelo_PorDepartamento_Limpeza();
                RecuperarGrupos_Web();
            }
        }
        /// <summary>
        /// In the routing chain, the Álcool check comes before Desinfetante, the reverse of the
        /// method order here.
        /// </summary>
        private void Pesquisa_PorGrupo_AlcoolRemovedores()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 111, NomeGrupo = "Álcoois e Removedores" });
                Modelo_PorDepartamento_Limpeza();
                RecuperarGrupos_Web();
            }
        }
        #endregion

        #region Mercearia e alimentos
        /// <summary>
        /// Department 1, shared by the Mercearia department search and its grocery groups.
        /// </summary>
        private void Modelo_PorDepartamento_MerceariaAlimentos()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Mercearia e Alimentos";
            AppData.produtoGridControl.IdDepartamento = 1;
        }
        private void Pesquisar_PorDepartamento_MerceariaAlimentos()
        {
            if (CategoriasMasterDetailPageMaster.menuLateral != null)
            {
                Modelo_PorDepartamento_MerceariaAlimentos();
                CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(AppData.produtoGridControl.IdDepartamento, AppData.produtoGridControl.Nomegrupo);
                RecuperarGrupos_Web();
            }
        }

        /// <summary>
        /// Opens group 60 "Arroz" under department 1.
        /// </summary>
        private void Pesquisar_PorGrupo_Arroz()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 60, NomeGrupo = "Arroz" });
                Modelo_PorDepartamento_MerceariaAlimentos();
                RecuperarGrupos_Web();
            }
        }
        /// <summary>
        /// Feijão maps to group 2, "Feijões e Grãos".
        /// </summary>
        private void Pesquisar_PorGrupo_Feijao()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 2, NomeGrupo = "Feijões e Grãos" });
                Modelo_PorDepartamento_MerceariaAlimentos();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_Acucar()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 26, NomeGrupo = "Açúcares e Adoçantes" });
                Modelo_PorDepartamento_MerceariaAlimentos();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_CafeCha()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 106, NomeGrupo = "Cafés e Chás" });
                Modelo_PorDepartamento_MerceariaAlimentos();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_Macarrao()
        {
            if (main != null)
            {
                // Macarrão maps to group 61, "Massas".
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 61, NomeGrupo = "Massas" });
                Modelo_PorDepartamento_MerceariaAlimentos();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_OleoAzeite()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 28, NomeGrupo = "Óleos e Azeites" });
                Modelo_PorDepartamento_MerceariaAlimentos();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_Achocolatado()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 107, NomeGrupo = "Achocolatados em Pó" });
                Modelo_PorDepartamento_MerceariaAlimentos();
                RecuperarGrupos_Web();
            }
        }
        private void Pesquisar_PorGrupo_MolhoTomate()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 164, NomeGrupo = "Molhos de Tomate" });
                Modelo_PorDepartamento_MerceariaAlimentos();
                RecuperarGrupos_Web();
            }
        }
        /// <summary>
        /// Group 213 "Orientais" is the last group check in the routing chain; only the Padaria
        /// department check and the plain fallback follow it.
        /// </summary>
        private void Pesquisar_PorGrupo_Orientais()
        {
            if (main != null)
            {
                main.OpenSubGrupo(new EntidadeGrupo { CodGrupo = 213, NomeGrupo = "Orientais" });
                Modelo_PorDepartamento_MerceariaAlimentos();
                RecuperarGrupos_Web();
            }
        }
        #endregion

        #region Padaria
        /// <summary>
        /// Sets the title "Padaria" and department 7 in the same way as the other department
        /// helpers. The Padaria branch is the last match in the routing chain before the plain
        /// fallback.
        /// </summary>
        private void Modelo_PorDepartamento_Padaria()
        {
            this.Title = AppData.produtoGridControl.Nomegrupo = "Padaria";
            AppData.produtoGridControl.IdDepartamento = 7;
        }
        #endregion
        #endregion
    }
}
