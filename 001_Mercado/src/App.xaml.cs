/*
 * Sets up the application at startup: it picks the first page by platform, loads the shopping cart
 * and starts push notifications when the platform is not UWP. Server calls go through the shared
 * BaseServer in the http field, with a request method and a response handler paired for each
 * endpoint (branches, cart products, voucher). Each background thread only posts its work back to
 * the main thread, so the work itself runs on the UI thread. Any exception inside that work is
 * caught and discarded.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Net;
using System.Threading;
using Plugin.Connectivity;


namespace Mercado
{
    public partial class App : Application
    {

        /// <summary>
        /// Static so other code can reach the master-detail page; on Android this code leaves it
        /// unassigned because the splash screen is shown instead.
        /// </summary>
        public static CategoriasMasterDetailPage paginaPrincipal;
        /// <summary>
        /// One BaseServer instance serves every request here, except that Teste_Web replaces it
        /// with a new one before posting.
        /// </summary>
        private BaseServer http = new BaseServer();

        public App()
        {
            InitializeComponent();

            // Both static flags are reset before any page is built, so pages created in LoadApp
            // start from a known state.
            Pedido_Info_Page.IsNewPedido = false;
            Login_Page.IsLogin = false;

            LoadApp();

            LoadCarrinhoCompras();

            InitializeOneSignal();
        }

        void InitializeOneSignal()
        {
            if (Device.RuntimePlatform != "UWP")
            {
                GerenciaOneSignal.Inicializar();
            }
        }

        void LoadCarrinhoCompras()
        {
            // The thread only queues work with BeginInvokeOnMainThread, which defers cart loading
            // until after the constructor has returned and MainPage is set.
            Thread thread = new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
               {
                   try
                   {
                       ManagerCarrinho.StartProdutosAddsCarrinho();

                       ManagerControlsCarrinho.Start();

                       // A stored cart id above zero means an earlier cart exists; zero skips the
                       // server fetch.
                       if (StoragePedido.IdCarrinho > 0)
                           RecuperaProdutosCarrinho();
                   }
                   catch (Exception)
                   {
                   }
               });
            });

            thread.Start();
        }

        void LoadApp()
        {
            // RuntimePlatform is compared as a plain string, so any platform other than Android,
            // iOS and UWP included, goes straight to the category master-detail page.
            if (Device.RuntimePlatform == "Android")
            {
                MainPage = new NavigationPage(new SplashScreen());
            }
            else
            {
                paginaPrincipal = new CategoriasMasterDetailPage();
                // The navigation bar is hidden on the root page even though it is wrapped in a
                // NavigationPage.
                NavigationPage.SetHasNavigationBar(paginaPrincipal, false);
                MainPage = new NavigationPage(paginaPrincipal);
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        void RecuperaFiliais_Server()
        {
            // With no connection, no thread is created and the stored branch details keep their
            // previous values.
            if (CrossConnectivity.Current.IsConnected)
            {
                Thread thread = new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            string url = String.Format("Empresa.svc/getFiliais?codEmpresa={0}", StorageEmpresa.IdEmpresa);
                            http.InicializaGET(url, Resposta_RecuperaFiliais);
                        }
                        catch (Exception)
                        {
                        }
                    });
                });

                thread.IsBackground = true;
                thread.Start();
            }
        }

        void Resposta_RecuperaFiliais(object sender, DownloadStringCompletedEventArgs e)
        {
            Thread thread = new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var FILIAIS = JsonManager.DeserializeObject<List<EntidadeFilial>>(e.Result, "result") as List<EntidadeFilial>;

                        if (FILIAIS != null)
                        {
                            // Every branch is checked without stopping at a match, so if two
                            // entries share IdFilial the last one's name, site and phones are
                            // kept.
                            foreach (var item in FILIAIS)
                            {
                                if (item.Id == StorageEmpresa.IdFilial)
                                {
                                    StorageEmpresa.NomeLoja = item.NomeFilial;
                                    StorageEmpresa.SiteUrl = item.Url;
                                    StorageEmpresa.TelefoneLoja = item.TelFixo;
                                    StorageEmpresa.TelefoneCelularLoja = item.TelCelular;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            });

            thread.IsBackground = true;
            thread.Start();
        }

        void RecuperaProdutosCarrinho()
        {
            // No connection means the cart is neither fetched nor cleared, so IdCarrinho stays set
            // for a later attempt.
            if (IsInternet())
            {
                IniciaThreadInIsBackground(() =>
                {
                    string url = String.Format("Carrinho.svc/getProdutosCarrinhoDisufo?codPedido={0}&Difuso={1}", StoragePedido.IdCarrinho, Storage.Difuso);
                    http.InicializaGET(url, Resposta_ProdutosCarrinho);
                });
            }
        }

        void Resposta_ProdutosCarrinho(object sender, DownloadStringCompletedEventArgs e)
        {
            IniciaThreadInIsBackground(() =>
            {
                var produtos = JsonManager.DeserializeObject<ObservableCollection<EntidadeProdutoCarrinho>>(e.Result, "result") as ObservableCollection<EntidadeProdutoCarrinho>;

                // A null result clears IdCarrinho. For example, a stored id of 12 becomes 0, and
                // on the next start LoadCarrinhoCompras no longer requests that cart.
                if (produtos != null)
                    AppData.CastEndAddCarrinho(produtos);
                else
                    StoragePedido.IdCarrinho = 0;
            });
        }

        bool IsInternet()
        {
            return CrossConnectivity.Current.IsConnected;
        }

        private delegate void ChamaServidor();
        /// <summary>
        /// The thread is marked background so it cannot keep the process alive. The delegate runs
        /// on the main thread, and any exception it throws is swallowed, so callers get no failure
        /// signal.
        /// </summary>
        void IniciaThreadInIsBackground(ChamaServidor metodo)
        {
            Thread thread = new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        metodo();
                    }
                    catch (Exception)
                    {
                    }
                });
            });

            thread.IsBackground = true;
            thread.Start();
        }

        void Teste_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                Thread thread = new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            String url = "Pedidos.svc/getCupomVoucher";

                            // The voucher request body is serialized under the key "cupom" using
                            // the DCCupomVoucher type.
                            String messages = JsonManager.PostSerialize("cupom", new DCCupomVoucher()
                            {
                                CodigoEmpresa = 6,
                                CodigoUsuario = 31775,
                                IsRetiradaEmLoja = false,
                                NomeCupom = "cupomteste15"
                            }, typeof(DCCupomVoucher));


                            http = new BaseServer();
                            http.InicializaPOST(url, messages, RespostaWeb_Teste);

                        }
                        catch (Exception)
                        {
                        }
                    });
                });

                thread.Start();
            }
        }

        void RespostaWeb_Teste(object sender, UploadStringCompletedEventArgs e)
        {
            // e.Result is read into a local and nothing else is done with it.
            var teste = e.Result.ToString();
        }
    }
}
