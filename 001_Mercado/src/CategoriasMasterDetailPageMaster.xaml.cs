/*
 * Builds and drives the app's side menu: it fills the store details, shows or hides items by login
 * and company settings, and loads the menu's department list from the server with home-page offer
 * sections placed above it. Every menu tap goes through a small set of dispatchers. Each
 * dispatcher reads the tapped Grid's ClassId and either pushes a page, opens an external URL, or
 * fetches store information and shows it in an alert. Network work starts a background thread
 * whose only job is to queue the real work back on the main thread. Each request method prepares
 * the shared BaseServer client, starts a download and attaches a completion handler. That handler
 * parses the "result" payload, formats it and shows an alert. The static menuLateral and the
 * statics MainPage.main and CategoriasMasterDetailPage.pagina are how this page and the others
 * reach each other, so the constructor registers this instance first.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class CategoriasMasterDetailPageMaster : ContentPage
    {
        #region Variáveis globais
        /// <summary>
        /// O menu lateral em uso; as outras páginas o chamam por aqui.
        /// </summary>
        public static CategoriasMasterDetailPageMaster menuLateral;

        /// <summary>
        /// One client shared by every request in this class. Each request method calls
        /// CreateWebClientGET or CreateWebClientPOST on it before using its proxy, and the
        /// constructor creates it before the first download starts.
        /// </summary>
        private BaseServer http;

        // Departamentos do menu (servidor) e as ofertas da home listadas acima deles.
        private List<EntidadeDepartamento> departamentos = new List<EntidadeDepartamento>();
        private List<EntidadeDepartamento> departamentosOferta = new List<EntidadeDepartamento>();

        // Horário de atendimento: EntidadeHorarioAtendimento.VariacaoMensal (1 a 5) marca o título e diz a semana do mês;
        // a posição do item na lista diz o dia (domingo primeiro).
        private string[] FlagVariacaoMensal = { "", "*", "**", "***", "****", "*****" };
        /// <summary>
        /// Indexed by the same VariacaoMensal value as FlagVariacaoMensal, so index 0 is unused and
        /// 5 reads as the last occurrence in the month.
        /// </summary>
        private string[] variacaoMensal = { "", "no primeiro", "no segundo", "no terceiro", "no quarto", "no último" };
        /// <summary>
        /// Indexed by an item's position in the hours list, so it only covers lists of up to seven
        /// items.
        /// </summary>
        private string[] DiaSemana = { "domingo", "segunda-feira", "terça-feira", "quarta-feira", "quinta-feira", "sexta-feira", "sábado" };
        #endregion

        public CategoriasMasterDetailPageMaster()
        {
            // Must run first: every later call in the constructor writes to controls declared in
            // the XAML.
            InitializeComponent();
            // Registered before anything else so other pages can call back into the menu as soon
            // as it exists.
            menuLateral = this;
            // Created before GetDepartamentoOuGrupo and SetAcessoPlataforma, which both use it.
            http = new BaseServer();

            // Label and visibility setup reads stored values that are already on hand. Only
            // GetDepartamentoOuGrupo and SetAcessoPlataforma go to the network, and they do not
            // block the constructor.
            SetLabelsInfoLoja();
            ManagerDesconectarUsusario();
            GerenciaNotificacoesUsusario();
            ManagerExistenciaFiliais();
            SetAcessoPlataforma();
            GetDepartamentoOuGrupo();

            // Primeiro uso do app: a apresentação abre sobre a home, depois que a página do menu entra na navegação.
            if (Storage.IsApresentacao)
                Device.BeginInvokeOnMainThread(() => ShowApresentacao());
        }

        #region DEPARTAMENTOS
        /// <summary>
        /// Recarrega a lista de departamentos do menu lateral.
        /// </summary>
        public void GetDepartamentoOuGrupo()
        {
            // When offline nothing is requested, and the menu keeps whatever list it already had.
            if (CrossConnectivity.Current.IsConnected)
            {
                // The thread only queues the call onto the main thread, so the request starts on
                // the UI thread after the constructor or caller has returned.
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // The response goes to GetDepartamentoOuGrupo_DownloadStringCompleted.
                            // Any exception while starting the request is swallowed.
                            http.InicializaGET("Produtos.svc/getDepartamentos?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString(), GetDepartamentoOuGrupo_DownloadStringCompleted);
                        }
                        catch (Exception)
                        { }
                    });
                })
                { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Completion handler for the department download. Reading e.Result throws when the
        /// download failed, and that exception, like any parse error, is silently dropped.
        /// </summary>
        private void GetDepartamentoOuGrupo_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The list is read from the "result" key of the response. A null parse
                        // result leaves the current departments in place.
                        List<EntidadeDepartamento> result = JsonManager.DeserializeObject<List<EntidadeDepartamento>>(e.Result, "result") as List<EntidadeDepartamento>;
                        if (result != null)
                        {
                            // Replaces the stored department list and then rebuilds the view.
                            // Offer sections set earlier through InsertOfertaDepartamentoHome stay
                            // on top.
                            departamentos = result;
                            SetDepartamentosListView();
                        }
                    }
                    catch (Exception)
                    { }
                });
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// As seções de oferta da home entram no topo da lista de departamentos.
        /// </summary>
        public void InsertOfertaDepartamentoHome(List<EntidadeDepartamento> ofertas)
        {
            // A null argument clears the offer sections instead of failing, so the menu falls back
            // to the departments alone.
            departamentosOferta = ofertas ?? new List<EntidadeDepartamento>();
            SetDepartamentosListView();
        }

        /// <summary>
        /// Rebuilds the menu items as offers first, then departments, in a new list assigned to
        /// ItemsSource. For example, 2 offers and 10 departments give 12 rows with the offers at
        /// positions 0 and 1.
        /// </summary>
        void SetDepartamentosListView()
        {
            List<EntidadeDepartamento> lista = new List<EntidadeDepartamento>(departamentosOferta);
            lista.AddRange(departamentos);
            ListView.ItemsSource = lista;
        }

        /// <summary>
        /// null quando o departamento não está no menu.
        /// </summary>
        public EntidadeDepartamento GetDepartamento(int codDepartamento)
        {
            // Searches only the server departments, not the offer sections. When codes repeat,
            // List.Find returns the first match.
            return departamentos.Find(d => d.CodDepartamento == codDepartamento);
        }

        public void AbreDepartamento(int codDepartamento, string nome)
        {
            // Closes the drawer first, when the master-detail page exists, so the department opens
            // in view.
            if (CategoriasMasterDetailPage.pagina != null)
            {
                CategoriasMasterDetailPage.pagina.IsPresented = false;
            }
            if (MainPage.main != null)
            {
                // Reuses the home grid's tap handler by passing a new ProdutoGridControl that
                // carries the department code and default color. Nothing happens when the main
                // page is not registered.
                MainPage.main.OfertasGridView_Tapped(new ProdutoGridControl(nome, Stylesheet.DefaultBackgroundColor, true, PageAba.None) { IdDepartamento = codDepartamento, Cor = Stylesheet.DefaultBackgroundColor }, EventArgs.Empty);
            }
        }
        #endregion

        public async void AbreAppReceitas()
        {
            // Connectivity is checked before pushing, because the pushed page is not opened at all
            // while offline.
            if (CrossConnectivity.Current.IsConnected)
            {
                await Navigation.PushAsync(new Receitas_Home_Page());
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// Abre a informação pedida: horários, taxa, formas de pagamento, valor mínimo (página do site) ou cidades atendidas.
        /// </summary>
        public void AbreHorariosTaxas(string valor)
        {
            // The values match the ClassId strings of the menu Grids. An unknown value does
            // nothing.
            switch (valor)
            {
                case "HorariosAtendimento":
                    RecuperaHorarioAtendimento();
                    break;
                case "HorariosEntrega":
                    RecuperaHorarioEntrega();
                    break;
                case "TaxaEntrega":
                    RecuperaTaxaEntrega();
                    break;
                case "FormasPagamento":
                    // The only case here that opens an in-app page instead of fetching data or a
                    // URL.
                    OpenPage(new FormasPagamento_Page());
                    break;
                case "ValorMinimoCompra":
                    // The minimum order value is shown on the store website, not fetched as data.
                    RecuperaTaxaEntregaUrl();
                    break;
                case "CidadesAtendidas":
                    RecuperaCidadeEntrega();
                    break;
            }
        }

        /// <summary>
        /// "Trocar de loja" só aparece quando a empresa tem filiais.
        /// </summary>
        public void ManagerExistenciaFiliais()
        {
            // Bound to the stored flag, so the menu item only appears when the company has
            // branches. Calling this again after the flag changes refreshes it.
            SelecionarFilial_Grid.IsVisible = Storage.IsFilials;
        }

        public async void SetQuantidadeMensagemNaoLida()
        {
            // Waits for the count from the push-notification helper, then hands it to the int
            // overload on the main thread.
            int quantidade = await new GerenciaUsuarioOneSignal().GetQuantidadeNotificacoes();
            Device.BeginInvokeOnMainThread(() => SetQuantidadeMensagemNaoLida(quantidade));
        }

        public void SetQuantidadeMensagemNaoLida(int quantidade)
        {
            QuantidadeMensagemNaoLida_Label.Text = quantidade.ToString();
            // The badge is hidden for zero, and for any negative count, while its text is still
            // updated.
            QuantidadeMensagemNaoLida_Label.IsVisible = quantidade > 0;
        }

        public void SetColorBarraTituloMenu()
        {
            BarraTitulo_Menu_Grid.BackgroundColor = Stylesheet.DefaultBackgroundColor2;
        }

        void Receitas_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            AbreAppReceitas();
        }

        /// <summary>
        /// Os itens de horários e taxas do menu: o ClassId do Grid é o valor de AbreHorariosTaxas.
        /// </summary>
        void HorariosTaxas_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid)
            {
                // Any sender other than a Grid is ignored.
                AbreHorariosTaxas((sender as Grid).ClassId);
            }
        }

        private void Churrasqueiro_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            AbreAppChurrasqueiro();
        }

        public async void AbreAppChurrasqueiro()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Same connectivity gate as the recipes page.
                await Navigation.PushAsync(new Churrasqueiro.Churrasqueiro_Home_Page());
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        async void Sobre_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // No URL is opened while offline. Every "about" item falls under the connectivity
            // alert.
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    if (sender is Grid)
                    {
                        string classID = (sender as Grid).ClassId;

                        // The ClassId strings are the visible menu texts. An unmatched ClassId
                        // opens nothing and shows no alert.
                        switch (classID)
                        {
                            case "Quem somos":
                                OpenUrlApp(Storage.QuemSomos_Url);
                                break;

                            case "Onde estamos":
                                OpenUrlApp(Storage.OndeEstamos_Url);
                                break;

                            case "Como funciona":
                                OpenUrlApp(Storage.ComoFunciona_Url);
                                break;

                            case "Termos de uso":
                                OpenUrlApp(Storage.TermosUso_Url);
                                break;

                            case "Privacidade":
                                OpenUrlApp(Storage.Privacidade_Url);
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    // OpenUrlApp catches its own errors, so this alert only covers failures while
                    // reading the sender or a stored URL.
                    await DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível abrir a página.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        async void MinhaConta_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // An empty UserID means no one is logged in. Any item under "my account" then goes to
            // login instead of its own page.
            if (StorageUsuario.UserID == "")
            {
                await Navigation.PushAsync(new Login_Page());

            }
            else if (sender is Grid)
            {
                // Only logged-in users reach the ClassId dispatch.
                AbreDadosCliente((sender as Grid).ClassId);
            }
        }

        public async void AbreDadosCliente(string valor)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // "Desconectar" is the only case that stays on this page, and it asks for
                // confirmation first.
                switch (valor)
                {
                    case "MeusDados":
                        await Navigation.PushAsync(new CadastroCliente_Page());
                        break;
                    case "MeusEnderecos":
                        await Navigation.PushAsync(new MeusEnderecos_Page());
                        break;
                    case "MeusPedidos":
                        await Navigation.PushAsync(new MeusPedidos_Page());
                        break;
                    case "Notificacoes":
                        await Navigation.PushAsync(new Notificacoes_Page());
                        break;
                    case "Desconectar":
                        OnAlertDesconectarClicked();
                        break;
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
            // Runs in every case, including offline and unknown values, so the home product dialog
            // never stays open behind the new page.
            EsconderDialogoInfoProduto();
        }

        void EsconderDialogoInfoProduto()
        {
            if (MainPage.main != null)
            {
                // Nothing is hidden when the main page is not registered.
                MainPage.main.ShowDialogProduto(false);
            }
        }

        void Home_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (MainPage.main != null)
            {
                // Reuses the home toolbar handler with null arguments, then closes the drawer
                // below.
                MainPage.main.Home_ToolbarItem_Clicked(null, null);
            }
            if (CategoriasMasterDetailPage.pagina != null)
            {
                CategoriasMasterDetailPage.pagina.IsPresented = false;
            }
        }

        async void InfoEmpresa_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Info_Empresa_Page());
        }

        void SelecionarFilial_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            AbrirPaginaFiliais();
        }

        async void OpenUrl_Velviro_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Xamarin.Essentials.Launcher.OpenAsync("https://vendor-site.example");
        }



        public void RecuperaCidadeEntrega()
        {
            // The acceptance flag is set before the connectivity check, so it becomes true even
            // when no request is made.
            StorageUsuario.AceiteCidadesEntregaOuRetiradaEmLoja = true;
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The drawer is closed and the home loading dialog is shown before the
                        // request, and the completion handler hides the dialog again.
                        EsconderAbaMenuLateral();
                        SetLoadingDialogHome(true);

                        try
                        {
                            // Cities are requested per company, while opening hours are requested
                            // per branch.
                            string url = http.GetUrl("Empresa.svc/getCidadesEntrega?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString());
                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(url));
                            // The handler is attached to the proxy that CreateWebClientGET just
                            // prepared on the shared client.
                            http.proxy.DownloadStringCompleted += RecuperaCidadeEntrega_DownloadStringCompleted;
                        }
                        catch (Exception)
                        {
                            // A failure while starting the request hides the loading dialog here,
                            // because no completion handler will run.
                            SetLoadingDialogHome(false);
                            DisplayAlert("Atenção", "Não foi possível recuperar as cidades que fazem entrega.", "Ok");
                        }
                    });
                })
                { IsBackground = true }.Start();
            }
        }

        private void RecuperaCidadeEntrega_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The payload is a plain list of city names under "result".
                        List<string> result = JsonManager.DeserializeObject<List<string>>(e.Result, "result") as List<string>;
                        if (result != null)
                        {
                            if (result.Count > 0)
                            {
                                // The message is built line by line. For ["A", "B"] the result is
                                // the header, a blank line, then "- A" and "- B", each on its own
                                // line.
                                string cidades = "Disponibilizamos entrega em domícilio na(s) seguinte(s) cidade(s):\n\n";
                                foreach (string cidade in result)
                                {
                                    cidades = cidades + "- " + cidade + "\n";
                                }

                                SetMessageComCidades(cidades);
                            }
                            else
                            {
                                // An empty list means no cities are registered, so the store phone
                                // is shown instead.
                                DisplayAlert(StorageEmpresa.NomeLoja, string.Format("Ainda não foi cadastrado as cidades com disponibilidade de entrega.\n\nPor favor, entre em contato pelo telefone: {0} para maiores informações.", StorageEmpresa.TelefoneLoja), "Ok");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar as cidades que fazem entrega.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar as cidades que fazem entrega.", "Ok");
                    }
                    // Runs after every outcome, success or error, because it sits outside the try.
                    SetLoadingDialogHome(false);
                });
            })
            { IsBackground = true }.Start();
        }



        public void RecuperaHorarioAtendimento()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        EsconderAbaMenuLateral();
                        SetLoadingDialogHome(true);

                        try
                        {
                            // Uses the branch id, unlike the delivery requests, which use the
                            // company id.
                            string url = http.GetUrl("Empresa.svc/getHorariosAtendimento?codFilial=" + StorageEmpresa.IdFilial.ToString());
                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += RecuperaHorarioAtendimento_DownloadStringCompleted;
                        }
                        catch (Exception)
                        {
                            SetLoadingDialogHome(false);
                            DisplayAlert("Atenção", "Não foi possível recuperar os horários de atendimento.", "Ok");
                        }
                    });
                }).Start();
            }
            else
            {
                // Only this group of request methods and RecuperaCidadeEntrega (which shows
                // nothing) differ when offline. The hour and fee methods alert, while
                // RecuperaCidadeEntrega is silent.
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void RecuperaHorarioAtendimento_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Each item carries a display title and a VariacaoMensal code. The item's
                        // position in the list stands for the weekday.
                        List<EntidadeHorarioAtendimento> result = JsonManager.DeserializeObject<List<EntidadeHorarioAtendimento>>(e.Result, "result") as List<EntidadeHorarioAtendimento>;
                        if (result != null)
                        {
                            if (result != null)
                            {
                                if (result.Count > 0)
                                {
                                    // The titles are collected first, and the monthly notes are
                                    // appended after all of them.
                                    string horarios = string.Empty;
                                    string infoVariacaoMensal = string.Empty;

                                    foreach (EntidadeHorarioAtendimento item in result)
                                    {
                                        horarios = horarios + item.Titulo + "\n";
                                        // 0 and 10 add no note. For example, VariacaoMensal 2 on
                                        // the item at index 1 adds "**Aberto no segundo
                                        // segunda-feira do mês." Any other value outside 1 to 5,
                                        // or a noted item past index 6, makes an array index
                                        // throw, which ends in the catch alert below.
                                        if (item.VariacaoMensal > 0 && item.VariacaoMensal != 10)
                                        {
                                            // The item's index is found again with IndexOf, so the
                                            // weekday follows its position in the server's list.
                                            infoVariacaoMensal = infoVariacaoMensal + "\n" + string.Format("{0}Aberto {1} {2} do mês.", FlagVariacaoMensal[item.VariacaoMensal], variacaoMensal[item.VariacaoMensal], DiaSemana[result.IndexOf(item)]);
                                        }
                                    }

                                    // One alert holds all the titles, each followed by a newline,
                                    // and then the monthly notes, each preceded by a newline.
                                    DisplayAlert("HORÁRIOS DE ATENDIMENTO DA LOJA FÍSICA", horarios + infoVariacaoMensal, "Fechar");
                                }
                                else
                                {
                                    DisplayAlert(StorageEmpresa.NomeLoja, string.Format("Ainda não foi cadastrado os horários de atendimento.\n\nPor favor, entre em contato pelo telefone: {0} para maiores informações.", StorageEmpresa.TelefoneLoja), "Ok");
                                }
                            }
                            else
                            {
                                DisplayAlert(StorageEmpresa.NomeLoja, string.Format("Ainda não foi cadastrado os horários de atendimento.\n\nPor favor, entre em contato pelo telefone: {0} para maiores informações.", StorageEmpresa.TelefoneLoja), "Ok");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar os horários de atendimento.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar os horários de atendimento.", "Ok");
                    }
                });
            }).Start();

            SetLoadingDialogHome(false);
        }

        public void RecuperaHorarioEntrega()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        EsconderAbaMenuLateral();
                        SetLoadingDialogHome(true);

                        try
                        {
                            // Delivery hours are per company.
                            string url = http.GetUrl("Empresa.svc/getHorariosEntrega?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString());
                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += RecuperaHorarioEntrega_DownloadStringCompleted;
                        }
                        catch (Exception)
                        {
                            SetLoadingDialogHome(false);
                            DisplayAlert("Atenção", "Não foi possível recuperar os horários de atendimento.", "Ok");
                        }
                    });
                }).Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void RecuperaHorarioEntrega_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Each entry carries a weekday name and a list of time-slot titles.
                        List<EntidadeHorarioEntregaInfo> result = JsonManager.DeserializeObject<List<EntidadeHorarioEntregaInfo>>(e.Result, "result") as List<EntidadeHorarioEntregaInfo>;
                        if (result != null)
                        {
                            if (result != null)
                            {
                                if (result.Count > 0)
                                {
                                    string horarios = string.Empty;

                                    // Builds the text one day block at a time, with the day in
                                    // capitals and then one slot per line. A blank line goes
                                    // between blocks but not after the last. For example, two days
                                    // with one slot each give "SEG\n8-12\n\nTER\n8-12\n".
                                    for (int i = 0; i < result.Count; i++)
                                    {
                                        horarios = horarios + result[i].DiaSemana.ToUpper() + "\n";
                                        foreach (string titulo in result[i].Titulo)
                                        {
                                            horarios = horarios + titulo + "\n";
                                        }
                                        if (i < result.Count - 1)
                                            horarios += "\n";
                                    }

                                    DisplayAlert("Horários de Entrega", horarios, "Fechar");
                                }
                                else
                                {
                                    DisplayAlert(StorageEmpresa.NomeLoja, string.Format("Ainda não foi cadastrado os horários de entrega.\n\nPor favor, entre em contato pelo telefone: {0} para maiores informações.", StorageEmpresa.TelefoneLoja), "Ok");
                                }
                            }
                            else
                            {
                                DisplayAlert(StorageEmpresa.NomeLoja, string.Format("Ainda não foi cadastrado os horários de entrega.\nPor favor, entre em contato pelo telefone: {0} para maiores informações.", StorageEmpresa.TelefoneLoja), "Ok");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar os horários de entrega.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception here, including a failed download, shows the "not
                        // registered yet" message with the store phone rather than the failure
                        // text.
                        DisplayAlert(StorageEmpresa.NomeLoja, string.Format("Ainda não foi cadastrado os horários de entrega.\n\nPor favor, entre em contato pelo telefone: {0} para maiores informações.", StorageEmpresa.TelefoneLoja), "Ok");
                    }
                });
            }).Start();
            SetLoadingDialogHome(false);
        }

        void RecuperaTaxaEntrega()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        EsconderAbaMenuLateral();
                        SetLoadingDialogHome(true);

                        try
                        {
                            // The delivery fee is per company.
                            string url = http.GetUrl("Empresa.svc/getTaxaEntrega?codEmpresa=" + StorageEmpresa.IdEmpresa.ToString());
                            http.CreateWebClientGET();
                            http.proxy.DownloadStringAsync(new Uri(url));
                            http.proxy.DownloadStringCompleted += RecuperaTaxaEntrega_DownloadStringCompleted;
                        }
                        catch (Exception)
                        {
                            SetLoadingDialogHome(false);
                            DisplayAlert("Atenção", "Não foi possível recuperar a taxa de entrega.", "Ok");
                        }
                    });
                }).Start();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void RecuperaTaxaEntrega_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The fee comes back as one ready-to-show string. A null value throws at
                        // ToString and ends in the catch alert.
                        string result = JsonManager.DeserializeObject<string>(e.Result, "result").ToString();
                        if (result != null)
                        {
                            // An empty string means no fee has been registered.
                            if (result != string.Empty)
                            {
                                DisplayAlert("Taxa de Entrega", result, "Fechar");
                            }
                            else
                            {
                                DisplayAlert(StorageEmpresa.NomeLoja, string.Format("Ainda não foi cadastrado a taxa de entrega.\n\nPor favor, entre em contato pelo telefone: {0} para maiores informações.", StorageEmpresa.TelefoneLoja), "Ok");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar a taxa de entrega.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar a taxa de entrega.", "Ok");
                    }
                });
            }).Start();
            SetLoadingDialogHome(false);
        }

        async void SetMessageComCidades(string texto)
        {
            // Awaited so the city text is shown as one alert with a single Ok button.
            await DisplayAlert("CIDADES ATENDIDAS", texto, "Ok");
        }

        async void RecuperaTaxaEntregaUrl()
        {
            try
            {
                // Opens the store website's fee page through the system launcher, with the company
                // and branch ids in the query. For example, company 3 and branch 7 give cE=3&cF=7.
                await Xamarin.Essentials.Launcher.OpenAsync(string.Format("{0}/Home/InfoTaxaEntrega?cE={1}&cF={2}", StorageEmpresa.SiteUrl, StorageEmpresa.IdEmpresa, StorageEmpresa.IdFilial));
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível abrir a página desejada. POr favor tente novamente mais tarde.", "Ok");
            }
        }

        public async void OpenPage(Page page)
        {
            // Pushes onto this page's navigation stack, so the new page opens above the menu.
            await Navigation.PushAsync(page);
        }

        DCAcessoPlataforma GetAcessoPlataforma()
        {
            // Builds the access record that SetAcessoPlataforma posts, identifying the company,
            // the user (0 when logged out) and the device type.
            return new DCAcessoPlataforma()
            {
                IdEmpresa = StorageEmpresa.IdEmpresa,
                IdUsuario = GetIdUsuario(),
                IdPlataforma = FinalizaPedido_Page.GetTipoDispositivo()
            };
        }

        private int GetIdUsuario()
        {
            // A stored id that is not an integer makes int.Parse throw. The one caller,
            // SetAcessoPlataforma, builds the record inside its try and drops that exception.
            if (StorageUsuario.UserID != "")
                return int.Parse(StorageUsuario.UserID);

            return 0;
        }

        string[] GetButtonsDisplayActionSheet()
        {
            // The action sheet is shown with no cancel button, and iOS gets an extra FECHAR entry.
            // Picking it matches neither branch in GerenciaUsuarioToSendPage.
            if (Device.RuntimePlatform == Device.iOS)
            {
                string[] botoes = { "ENTRAR", "CADASTRAR-SE", "FECHAR" };
                return botoes;
            }
            else
            {
                string[] botoes = { "ENTRAR", "CADASTRAR-SE" };
                return botoes;
            }
        }

        public void SetAcessoPlataforma()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // Records one access for this platform each time the menu is built. It
                            // is fire-and-forget: no completion handler is attached, and errors
                            // are swallowed.
                            string url = http.GetUrl("Empresa.svc/setAcessoPlataforma");
                            // The record is serialized under the "dcAcessoPlataforma" key expected
                            // by the POST body.
                            var json = JsonManager.PostSerialize("dcAcessoPlataforma", GetAcessoPlataforma(), typeof(DCAcessoPlataforma));

                            http.CreateWebClientPOST();
                            http.proxy.UploadStringAsync(new Uri(url), "POST", json);
                        }
                        catch (Exception)
                        { }
                    });
                }).Start();
            }
        }

        public void SetLabelsInfoLoja()
        {
            // The stored address JSON is parsed once for each of these two labels.
            LogradouroNumero_Loja_label.Text = Endereco.GetEnderecoFromJsonString(Storage.EnderecoEmpresaJson).LogradouroNumero;
            BairroCidadeEstado_Loja_label.Text = Endereco.GetEnderecoFromJsonString(Storage.EnderecoEmpresaJson).BairroCidadeEstado;

            // Shows whichever phone exists. When both are set and equal after trimming, the number
            // is shown once. Otherwise the landline comes first, as in "landline ou mobile". With
            // both empty, the label is left empty.
            if (StorageEmpresa.TelefoneCelularLoja == "")
            {
                Telefone_Loja_label.Text = StorageEmpresa.TelefoneLoja;
            }
            else if (StorageEmpresa.TelefoneLoja == "")
            {
                Telefone_Loja_label.Text = StorageEmpresa.TelefoneCelularLoja;
            }
            else if (StorageEmpresa.TelefoneLoja.Trim() == StorageEmpresa.TelefoneCelularLoja.Trim())
            {
                Telefone_Loja_label.Text = StorageEmpresa.TelefoneLoja;
            }
            else
                Telefone_Loja_label.Text = StorageEmpresa.TelefoneLoja + " ou " + StorageEmpresa.TelefoneCelularLoja;
        }

        void EsconderAbaMenuLateral()
        {
            // Closes the drawer through the app's main page before a loading dialog or alert
            // appears.
            App.paginaPrincipal.IsPresented = false;
        }

        void SetLoadingDialogHome(bool valor)
        {
            // Only acts when the main page is registered, so the loading dialog is skipped
            // otherwise.
            if (MainPage.main != null)
            {
                MainPage.main.DialogProgress(valor);
            }
        }

        public async void ShowPageFilialStatusInativo(EntidadeStatusEmpresa status)
        {
            await Navigation.PushAsync(new Mensagens_Page(status));
        }

        public async void ShowCarrinho()
        {
            await Navigation.PushAsync(new CarrinhoCompras_Page());
        }

        public async void GerenciaUsuarioToSendPage()
        {
            // DisplayActionSheet returns the chosen button's text, which is then compared against
            // the labels from GetButtonsDisplayActionSheet.
            var action = await DisplayActionSheet("Olá, você ainda não se cadastrou ou se conectou", null, null, GetButtonsDisplayActionSheet());

            if (action == "ENTRAR")
            {
                await Navigation.PushAsync(new Login_Page());
            }
            else if (action == "CADASTRAR-SE")
            {
                await Navigation.PushAsync(new CadastroCliente_Page());
            }
            // Runs whatever was chosen, so the product dialog is closed even when the sheet is
            // dismissed.
            EsconderDialogoInfoProduto();
        }

        public async void ShowApresentacao()
        {
            await Navigation.PushAsync(new Apresentacao_Page());
        }

        async void OpenUrlApp(string url)
        {
            try
            {
                // Launcher failures, such as an empty or malformed URL, are caught and reported in
                // the alert below.
                await Xamarin.Essentials.Launcher.OpenAsync(url);
            }
            catch (Exception)
            {
                await DisplayAlert("Atenção", "Não foi possível abrir a página neste momento.\n\nTente novamente mais tarde.", "OK");
            }
        }

        public async void AbrirPaginaFiliais()
        {
            await Navigation.PushAsync(new Filiais_Seleciona_Page());
        }

        async void OnAlertDesconectarClicked()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // The alert returns true only for "Desconectar". On "Cancelar" nothing is cleared.
                bool opcao = await DisplayAlert("DESEJA DESCONECTAR?", "Se desconectar agora, os produtos no carrinho serão automaticamente removidos.", "Desconectar", "Cancelar");

                if (opcao)
                {
                    new Thread(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The push device is unregistered first. Local session data is cleared
                            // only when that succeeds, so a failure keeps the user logged in.
                            if (new GerenciaUsuarioOneSignal().DesconectaDisposivoPush())
                            {
                                if (CategoriasMasterDetailPage.pagina != null)
                                {
                                    CategoriasMasterDetailPage.pagina.IsPresented = false;
                                }

                                // Clearing UserID is what marks the session as logged out for
                                // every check against "" in this page.
                                StorageUsuario.UserID = "";
                                Storage.IsUsuarioParticipaClube = false;
                                // The cart id is reset before the cart is restarted and the main
                                // page refreshed, so both start from an empty cart as the
                                // confirmation warns.
                                StoragePedido.IdCarrinho = 0;
                                ManagerCarrinho.StartProdutosAddsCarrinho();
                                MainPage.main.UptadeDataOnBackPage();

                                StorageUsuario.AceiteCidadesEntregaOuRetiradaEmLoja = false;

                                // After logging out the user is offered login or sign-up right
                                // away.
                                GerenciaUsuarioToSendPage();
                                // Called after UserID is cleared, so the disconnect button is
                                // hidden again.
                                ManagerDesconectarUsusario();
                            }
                            else
                            {
                                DisplayAlert("Atenção", "Não foi possível desconectar no momento, tente novamente mais tarde.", "Ok");
                            }
                        });
                    })
                    { IsBackground = true }.Start();
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        public void ManagerDesconectarUsusario()
        {
            // Visible only while someone is logged in.
            Desconectar_MeusDados_CategoriasMasterDetailsPage_Button.IsVisible = (StorageUsuario.UserID != "");
        }

        public void GerenciaNotificacoesUsusario()
        {
            // The notifications item is shown only when a push app id is configured.
            Notificacoes_MeusDados_CategoriasMasterDetailsPage_Button.IsVisible = StorageEmpresa.AppIdOneSignal != "";
        }
    }
}
