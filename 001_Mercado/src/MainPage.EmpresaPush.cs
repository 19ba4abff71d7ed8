/*
 * Extends MainPage with the server calls and dialogs that run around the home screen. It checks
 * the company's status and, from that result, loads branch phones, club info and an abandoned
 * cart, or shows the inactive-branch page. It also turns stored push-notification fields into
 * navigation, loads group and favorite product lists into the second and third layouts, and shows
 * the delivery and club-terms dialogs. Most methods start a thread whose only job is to post work
 * to the main thread, so requests, handlers and UI changes all run there. The methods share the
 * `http` field, its `proxy` client, the static Storage classes and
 * `CategoriasMasterDetailPageMaster.menuLateral`.
 */
using Mercado.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Mercado.App;

namespace Mercado
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Requests the status of the company in StorageEmpresa.IdEmpresa;
        /// StatusEmpresa_DownloadStringCompleted handles the reply. When offline it does nothing
        /// and shows no alert, unlike IsEmpresaTemFiliaisAsync_Web.
        /// </summary>
        public void RecuperarStatusEmpresa_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // The thread only posts to the main thread, so building the request and attaching
                // the handler both run on the UI thread.
                new Thread(() =>
                {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                                {
                                    // The query is built by string concatenation, e.g. IdEmpresa 5
                                    // gives "Empresa.svc/getStatusEmpresa?codEmpresa=5", which
                                    // GetUrl turns into the full address.
                                    string url = http.GetUrl("Empresa.svc/getStatusEmpresa?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString());

                                    // CreateWebClientGET sets up http.proxy, and the next two
                                    // lines use that proxy, so this call must come first. Any
                                    // exception in these steps is swallowed, and no status
                                    // handling follows.
                                    http.CreateWebClientGET();
                                    http.proxy.DownloadStringAsync(new Uri(url));
                                    http.proxy.DownloadStringCompleted += StatusEmpresa_DownloadStringCompleted;

                            }                               
                                catch (Exception ex)
                                {
                            }

                            return;
                        });
                    }){ IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Reads the "result" element of the reply as EntidadeStatusEmpresa and takes one of three
        /// paths: an active status loads phones and club info and may recover the cart; an inactive
        /// status shows the inactive-branch page; a null status loads phones and club info but
        /// never tries the cart.
        /// </summary>
        private void StatusEmpresa_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // WebClient's e.Result throws when the download failed, and the catch
                        // below ignores that, so a failed request changes nothing on screen.
                        EntidadeStatusEmpresa status = JsonManager.DeserializeObject<EntidadeStatusEmpresa>(e.Result, "result") as EntidadeStatusEmpresa;

                        if (status != null)
                        {

                            if (status.Status == true)
                            {
                                RecuperaTelefonesFilial_Web();
                                RecuperarInformacaoClube_Web();

                                // The cart is recovered only for a logged-in user with no current
                                // cart, e.g. UserID "12" and IdCarrinho 0; an empty UserID or any
                                // nonzero IdCarrinho skips it.
                                if (!String.Equals(StorageUsuario.UserID, "") && StoragePedido.IdCarrinho == 0)
                                {
                                    RecuperarCarrinhoAbandonado_Web();
                                }
                            }
                            else
                            {
                                // The side menu may not exist yet, so the inactive page is shown
                                // only when it does.
                                if(CategoriasMasterDetailPageMaster.menuLateral != null)
                                    CategoriasMasterDetailPageMaster.menuLateral.ShowPageFilialStatusInativo(status);
                            }
                        }
                        else
                        {
                            // With no status object, phones and club info still load, so the
                            // screen works without a parsed status.
                            RecuperaTelefonesFilial_Web();
                            RecuperarInformacaoClube_Web();
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    return;
                });
            }){ IsBackground = true }.Start();
        }
        /// <summary>
        /// async void: asks the server whether the main company (Storage.IdEmpresaPrincipal, not
        /// IdEmpresa) has branches and stores the answer in Storage.IsFilials. That flag decides
        /// the delivery notes added in AceiteCidadeEntregaManagerStorage. The side menu is then
        /// told to refresh. Errors are ignored; offline shows an alert.
        /// </summary>
        private async void IsEmpresaTemFiliaisAsync_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // With no http instance the check is skipped silently, and IsFilials keeps its
                    // previous value.
                    if (http != null)
                    {
                        Storage.IsFilials = await http.GetBoolHttpAsync("Empresa.svc/isEmpresaPossuiFiliais?codEmpresa=" + Storage.IdEmpresaPrincipal.ToString());

                            if (CategoriasMasterDetailPageMaster.menuLateral != null)
                                CategoriasMasterDetailPageMaster.menuLateral.ManagerExistenciaFiliais();
                        
                    }
                }
                catch (Exception ex) { }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }
        /// <summary>
        /// Same request pattern as RecuperarStatusEmpresa_Web, but keyed by
        /// StorageEmpresa.IdFilial; the reply goes to RespostaWeb_RecuperaTelefonesFilial.
        /// </summary>
        public void RecuperaTelefonesFilial_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            
                            string url = http.GetUrl("Empresa.svc/getTelefonesFilial?codFilial=" + StorageEmpresa.IdFilial.ToString());

                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += RespostaWeb_RecuperaTelefonesFilial;
                        }

                        catch (Exception ex)
                        {
                        }

                        return;
                    });
                }){ IsBackground = true }.Start();
            }
        }
        /// <summary>
        /// Copies the branch's mobile and landline numbers into StorageEmpresa first, then asks the
        /// side menu to redraw its store labels. That order lets the labels show the new values. A
        /// null reply or failure leaves the old numbers in place.
        /// </summary>
        private void RespostaWeb_RecuperaTelefonesFilial(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        EntidadeTelefone telefones = JsonManager.DeserializeObject<EntidadeTelefone>(e.Result, "result") as EntidadeTelefone;

                        if (telefones != null)
                        {
                            StorageEmpresa.TelefoneCelularLoja = telefones.CelularTelefone;
                            StorageEmpresa.TelefoneLoja = telefones.FixoTelefone;

                            if (CategoriasMasterDetailPageMaster.menuLateral != null)
                            {
                                CategoriasMasterDetailPageMaster.menuLateral.SetLabelsInfoLoja();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    return;
                });
            }){ IsBackground = true }.Start();
        }
        /// <summary>
        /// Acts on the push-notification fields saved in StorageNotificacaoPush, but only when a
        /// OneSignal app id is set. Pagina, PaginaComParametro, ProdutoOferta and Produto are
        /// checked in that order, and only the first non-empty one is acted on. The message dialog
        /// is then handled on its own, and every field is cleared.
        /// </summary>
        public void ExecutaEventosPush()
        {

            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (StorageEmpresa.AppIdOneSignal != String.Empty)
                    {
                        if (StorageNotificacaoPush.Pagina.Length > 0)
                        {
                            // Each known page name maps to a side-menu call carrying the same
                            // name; an unknown name matches no case and opens nothing.
                            switch (StorageNotificacaoPush.Pagina)
                            {
                                case "MeusDados": CategoriasMasterDetailPageMaster.menuLateral.AbreDadosCliente("MeusDados"); break;
                                case "MeusEnderecos": CategoriasMasterDetailPageMaster.menuLateral.AbreDadosCliente("MeusEnderecos"); break;
                                case "MeusPedidos": CategoriasMasterDetailPageMaster.menuLateral.AbreDadosCliente("MeusPedidos"); break;
                                case "Receitas": CategoriasMasterDetailPageMaster.menuLateral.AbreAppReceitas(); break;
                                case "Churrasqueiro": CategoriasMasterDetailPageMaster.menuLateral.AbreAppChurrasqueiro(); break;
                                case "HorariosAtendimento": CategoriasMasterDetailPageMaster.menuLateral.AbreHorariosTaxas("HorariosAtendimento"); break;
                                case "HorariosEntrega": CategoriasMasterDetailPageMaster.menuLateral.AbreHorariosTaxas("HorariosEntrega"); break;
                                case "TaxaEntrega": CategoriasMasterDetailPageMaster.menuLateral.AbreHorariosTaxas("TaxaEntrega"); break;
                                case "FormasPagamento": CategoriasMasterDetailPageMaster.menuLateral.AbreHorariosTaxas("FormasPagamento"); break;
                                case "ValorMinimoCompra": CategoriasMasterDetailPageMaster.menuLateral.AbreHorariosTaxas("ValorMinimoCompra"); break;
                                case "CidadesAtendidas": CategoriasMasterDetailPageMaster.menuLateral.AbreHorariosTaxas("CidadesAtendidas"); break;
                            }
                        }
                        else if (StorageNotificacaoPush.PaginaComParametro.Length > 0)
                        {
                            try
                            {
                                // Expected format is "MostrarUmPedido;<id>". For
                                // "MostrarUmPedido;42", IdPedido becomes 42 before My Orders
                                // opens. A missing or non-numeric id throws, the catch absorbs it,
                                // and nothing opens.
                                string[] param = StorageNotificacaoPush.PaginaComParametro.Split(';');
                                if (param[0] == "MostrarUmPedido")
                                {
                                    MeusPedidos_Page.IdPedido = int.Parse(param[1]);
                                    CategoriasMasterDetailPageMaster.menuLateral.AbreDadosCliente("MeusPedidos");
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                            
                        }
                        else if (StorageNotificacaoPush.ProdutoOferta.Length > 0)
                        {
                            try
                            {
                                // Only the second field is used, e.g. "x;7" calls
                                // RecuperarTodasOfertas_Web(7). The first field is not checked.
                                string[] param = StorageNotificacaoPush.ProdutoOferta.Split(';');
                                RecuperarTodasOfertas_Web(int.Parse(param[1]));
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        else if (StorageNotificacaoPush.Produto.Length > 0)
                        {
                            try
                            {
                                string[] param = StorageNotificacaoPush.Produto.Split(';');

                                // The first field picks the target kind and the second holds its
                                // id or search text. An unknown kind does nothing.
                                switch (param[0])
                                {
                                    case "UmProdutoEspecifico":
                                        // Product ids are parsed as long, while department and
                                        // group ids are parsed as int.
                                        long idProduto = long.Parse(param[1]);
                                        RecuperarUmProduto_Web(0, idProduto);
                                        break;

                                    case "Departamento":
                                        int idDepartamento = int.Parse(param[1]);
                                        // If the side menu has no department with this id, the
                                        // switch exits and nothing opens.
                                        EntidadeDepartamento departamento = CategoriasMasterDetailPageMaster.menuLateral.GetDepartamento(idDepartamento);

                                        if (departamento == null)
                                            break;

                                        CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(departamento.CodDepartamento, departamento.NomeDepartamento);
                                        break;

                                    case "Grupo":
                                        int idGrupo = int.Parse(param[1]);
                                        // Sets the group title used by the product grid and resets
                                        // the `pagina` counter to 0 before the group's products
                                        // are requested.
                                        AppData.produtoGridControl.NomegrupoAux = "Produtos";
                                        pagina = 0;
                                        RecuperarProdutosGrupo_Web(idGrupo);
                                        break;

                                    case "Pesquisa":
                                        // The search text is only the second field. For
                                        // "Pesquisa;arroz;5kg" the search runs for "arroz".
                                        RealizarPesquisaProdutos_Web(param[1]);
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }

                        // The message is shown whichever navigation branch ran, including none.
                        if (StorageNotificacaoPush.Mensagem.Length > 0)
                        {
                            MostrarMensagePush();
                        }

                        //Executar ações primeiro antes de limpar informações de notificação todas
                        StorageNotificacaoPush.LimpaTodosParametros();
                    }
                    return;
                });
            }).Start();
        }

        /// <summary>
        /// Runs only when push is configured, and refreshes the unread-message count in the side
        /// menu if the menu exists.
        /// </summary>
        public void SetQuantidadeMensagemNaoLida()
        {
            if (StorageEmpresa.AppIdOneSignal != String.Empty)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (CategoriasMasterDetailPageMaster.menuLateral != null)
                        {
                            CategoriasMasterDetailPageMaster.menuLateral.SetQuantidadeMensagemNaoLida();
                        }
                        return;
                    });
                }){ IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Returns true for any non-empty UserID. Otherwise it first hands the logged-out case to
        /// the side menu's GerenciaUsuarioToSendPage, when
        /// IsCategoriasMasterDetailPageMasterNaoNull allows, and then returns false. Calling it
        /// therefore has a side effect when no one is logged in.
        /// </summary>
        bool IsLogado()
        {
            if (StorageUsuario.UserID != "")
            {
                return true;
            }

            if(IsCategoriasMasterDetailPageMasterNaoNull())
                CategoriasMasterDetailPageMaster.menuLateral.GerenciaUsuarioToSendPage();

            return false;
        }
        /// <summary>
        /// The title and message are read when DisplayAlert is called, before the first await
        /// returns to the caller. So LimpaTodosParametros, which runs right after this call in
        /// ExecutaEventosPush, does not blank the open dialog.
        /// </summary>
        async void MostrarMensagePush()
        {
            await DisplayAlert(StorageNotificacaoPush.Titulo, StorageNotificacaoPush.Mensagem, "Ok");
        }
        /// <summary>
        /// The condition reduces to "carousel hidden", because the branch-bar state appears in both
        /// halves. A hidden carousel gives top margin -12, otherwise -6, with left 5, right 6 and
        /// bottom 0.
        /// </summary>
        void ManagerMarginManGrid()
        {
            int margin = -6;
            if((Caroussel_Container.IsVisible == false && Filial_Barra_Grid.IsVisible == false) ||
                    (Caroussel_Container.IsVisible == false && Filial_Barra_Grid.IsVisible == true))
            {
                margin = -12;
            }

            MainLayout.Margin = new Thickness(5, margin, 6, 0);
        }

        /// <summary>
        /// Handles the product sections of a department. A non-empty list replaces the third layout
        /// with the second and fills it. An empty list returns home (department 0) or reloads, then
        /// warns. A null or failed reply only warns.
        /// </summary>
        void GetGruposDepartamento_Second_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                List<EntidadeSecaoProdutos> produtos = JsonManager.DeserializeObject<List<EntidadeSecaoProdutos>>(e.Result, "result") as List<EntidadeSecaoProdutos>;

                                if (produtos != null)
                                {
                                    if (produtos.Count > 0)
                                    {
                                        // The scroll to the top is not awaited, so the layout
                                        // changes below continue while it runs.
                                        paginacao_ScrollView.ScrollToAsync(0, 0, false);

                                        StartVejaMais(AppData.produtoGridControl, true);
                                        TerceiraLayout.IsVisible = false;
                                        SecondLayout.IsVisible = true;

                                        // StartSecond runs before the list is filled, and
                                        // LoadProdutos then reads the lista_CategoriaGrid_Second
                                        // that was just filled.
                                        AppData.StartSecond();
                                        AppData.Load_CategoriaGridViewModels_Second(produtos);

                                        LoadProdutos(SecondLayout, AppData.lista_CategoriaGrid_Second, true);
                                        CriaEventos_BarrasVejaMais_MainPage_SecondLayout();
                                        Title = AppData.produtoGridControl.Nomegrupo;

                                        RecuperarGrupos_Web();
                                        UptadeDataOnBackPage();

                                        GerenciarVisibilidadeBanner2(false);
                                    }
                                    else
                                    {
                                        if (Storage.CodigoDepartamento == 0)
                                        {
                                            // Passing nulls triggers the same home action as
                                            // tapping the toolbar item.
                                            Home_ToolbarItem_Clicked(null, null);
                                        }
                                        else
                                        {
                                            Load();
                                            GerenciarVisibilidadeBanner2(false);
                                        }

                                        DisplayAlert("Atenção", "Departamento sem produtos no momento.", "Ok");
                                    }

                                    DialogProgress(false);
                                }
                                else
                                {
                                    DisplayAlert("Atenção", "Não foi possível carregar os produtos do grupo.", "Ok");
                                }
                            }
                            catch (Exception ex)
                            {
                                DisplayAlert("Atenção", "Não foi possível carregar os produtos do grupo.", "Ok");
                            }

                            return;
                        });
            }).Start();
        }

        /// <summary>
        /// Setting ItemsSource to null first makes the ListView rebind even when the same list
        /// instance is passed again. A null argument leaves the list as it was.
        /// </summary>
        public void UpdateGrupos(List<EntidadeGrupo> categorias)
        {
            if (categorias != null)
            {
                SubGrupo_ListView.ItemsSource = null;
                SubGrupo_ListView.ItemsSource = categorias;
            }

        }

        /// <summary>
        /// Changes the given list in place. Each offer entry goes in at index 0, so the last one
        /// added ends up first. With all four flags set the list starts with codes -3, -2, -1, 0
        /// (bulk, club, online-exclusive, general offers) and then the original groups.
        /// </summary>
        public void InsetOfertaGrupo(List<EntidadeGrupo> categorias)
        {
            if (categorias != null)
            {
                if (AppData.IsOfertaGrupo)
                {
                    categorias.Insert(0, new EntidadeGrupo { CodGrupo = 0, NomeGrupo = "Ofertas", IsOferta = true });
                }
                if (AppData.IsOfertaExclusivo)
                {
                    categorias.Insert(0, new EntidadeGrupo { CodGrupo = -1, NomeGrupo = "Ofertas exclusivas online", IsOferta = true, IsOfertaExclusica = true });
                }
                if (AppData.IsOfertaClube)
                {
                    categorias.Insert(0, new EntidadeGrupo { CodGrupo = -2, NomeGrupo = "Ofertas " + Storage.NomeDoClubeDaEmpresa, IsOferta = true, IsOfertaClube = true });
                }
                if (AppData.IsOfertaAtacado)
                {
                    categorias.Insert(0, new EntidadeGrupo { CodGrupo = -3, NomeGrupo = "ECONOMIZE COMPRANDO MAIS", IsOferta = true, IsOfertaAtacado = true });
                }

            }

        }

        /// <summary>
        /// Loads the user's favorites into the third layout: it shows progress, POSTs the user id
        /// to Favoritos.svc/getFavoritos, and
        /// RecuperarProdutosCategoria_Lista_Second_UploadStringCompleted fills the grid. The return
        /// after the thread keeps the offline alert for the disconnected case only.
        /// </summary>
        void RecuperarProdutosCategoria_Lista_Second_Server(EntidadeGrupo grupo)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            DialogProgress(true);

                            try
                            {
                                string url = http.GetUrl("Favoritos.svc/getFavoritos");
                                // The body is built from the name "codUsuario" and
                                // StorageUsuario.UserID, with typeof(int) passed as its type.
                                string post = JsonManager.PostSerialize("codUsuario", StorageUsuario.UserID, typeof(int));

                                // The URL above came from the previous http instance. From here on
                                // the http field holds this new BaseServer, and later calls use
                                // it.
                                http = new BaseServer();
                                http.CreateWebClientPOST();
                                http.proxy.UploadStringAsync(new Uri(url), "POST", post);
                                http.proxy.UploadStringCompleted += RecuperarProdutosCategoria_Lista_Second_UploadStringCompleted;
                            }
                            catch (Exception ex)
                            {
                                // If building or sending the request throws, progress is closed
                                // here, because no completion handler will run.
                                DialogProgress(false);
                                DisplayAlert("Atenção", "Não foi possível carregar seus FAVORITOS.", "Ok");
                            }
                            return;
                        });
                }).Start();
                return;
            }
            DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
        }
        /// <summary>
        /// Converts the favorites to Produto items, shows the third layout in place of the second,
        /// and titles it with NomegrupoAux. DialogProgress(false) runs after the try/catch, so
        /// progress closes on success, a null reply and an exception alike.
        /// </summary>
        void RecuperarProdutosCategoria_Lista_Second_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                List<EntidadeProduto> produtos = JsonManager.DeserializeObject<List<EntidadeProduto>>(e.Result, "result") as List<EntidadeProduto>;

                                if (produtos != null)
                                {
                                    ObservableCollection<Produto> produto = AppData.Cast(produtos);

                                    StartVejaMais(AppData.produtoGridControl, true);
                                    SecondLayout.IsVisible = false;
                                    TerceiraLayout.IsVisible = true;

                                    AppData.StartTerceira();
                                    AppData.Load_CategoriaGridViewModels_Terceiro(produto);

                                    LoadProdutos(TerceiraLayout, AppData.lista_CategoriaGrid_Terceira, true);
                                    Title = AppData.produtoGridControl.NomegrupoAux;

                                    UptadeDataOnBackPage();

                                    GerenciarVisibilidadeBanner2(false);
                                }
                                else
                                {
                                    DisplayAlert("Atenção", "Não foi possível carregar seus FAVORITOS.", "Ok");
                                }
                            }
                            catch (Exception ex)
                            {
                                DisplayAlert("Atenção", "Não foi possível carregar seus FAVORITOS.", "Ok");
                            }

                            DialogProgress(false);
                            return;
                        });
            }).Start();
        }

        /// <summary>
        /// Adds pickup and region notes only when the company has no branches.
        /// ControlaEntregaRetirada 0 adds the pickup line, 1 adds the no-pickup line, and other
        /// values add nothing. With 0 and region limits the text gains "\nTambém…", then an extra
        /// "\n", then "\nATENÇÃO!…".
        /// </summary>
        async void AceiteCidadeEntregaManagerStorage(string texto)
        {
            if (!Storage.IsFilials)
            {
                switch (Storage.ControlaEntregaRetirada)
                {
                    case 0:
                        texto += "\nTambém realizamos retirada em loja.";
                        break;
                    case 1:
                        texto += "\nNÃO REALIZAMOS RETIRADA EM LOJA.";
                        break;
                }
                
                if (Storage.IsLimiteEntregaPorRegiao)
                {
                    texto += (Storage.ControlaEntregaRetirada == 0 ? "\n" : "") + "\nATENÇÃO!\nLimitamos as entregas em algumas regiões.\nConsulte disponibilidade na sua região acessando o menu lateral.";
                }
                
            }

            bool aceito = await DisplayAlert("Caro cliente", texto, "Aceito", "Sair");

            // Only "Aceito" changes storage; "Sair" leaves AceiteCidadesEntregaOuRetiradaEmLoja
            // unchanged rather than setting it false.
            if (aceito)
            {
                StorageUsuario.AceiteCidadesEntregaOuRetiradaEmLoja = true;
            }
        }
        /// <summary>
        /// Accepting the terms activates the club. Declining asks whether to see the terms again:
        /// "Ver termos" calls this method again with the same text, and the prompts repeat until
        /// the user accepts or picks "Não agora", which shows the join-later message.
        /// </summary>
        async void MostrarMensagemTermosClube(string texto)
        {
            bool LerTermos = await DisplayAlert(Storage.NomeDoClubeDaEmpresa, texto, "Li e aceito os termos", "Não aceito");

            if (LerTermos)
            {
                AtivarClubeDoCliente_Web();
            }
            else
            {
                bool AceitarClube = await DisplayAlert(StorageEmpresa.NomeLoja, "Para participar do " + Storage.NomeDoClubeDaEmpresa + ", é necessário ler e aceitar os termos.\n\nDESEJA VER OS TERMOS?", "Ver termos", "Não agora");

                if (AceitarClube)
                {
                    MostrarMensagemTermosClube(texto);
                }
                else
                {
                    MensagemDeComoParticiparClubeDepois();
                }
            }
        }
        /// <summary>
        /// Builds the client used to join the club from storage. An empty UserID gives Id 0; a
        /// non-numeric UserID makes int.Parse throw FormatException. IsParticiparClube is set to
        /// true.
        /// </summary>
        DCPessoa GetCliente()
        {
            DCPessoa cliente = new DCPessoa
            {
                Id = StorageUsuario.UserID == "" ? 0 : int.Parse(StorageUsuario.UserID),
                IdEmpresa = StorageEmpresa.IdEmpresa,
                IsParticiparClube = true
            };

            return cliente;
        }
    }
}
