/*
 * Shows the signed-in user's orders and opens one of them on request. Each time the page appears,
 * it either posts the user id to the orders service or, with no user id, shows the no-orders
 * panel. The completion handler reads the response's "result" list, fills each order's status text
 * and color, and binds the list. It then checks the static IdPedido, set when a push notification
 * arrives, to open that order directly. Tapping an item, or a matching push id, stores the order
 * in the static PedidoResumido and pushes Pedido_Info_Page. Pull-to-refresh repeats the same
 * request.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeusPedidos_Page : ContentPage
    {
        /*
            0 - Pendente
            1 - Em separação
            2 - Aguardando retirada / Em rota de entrega
            3 - Entregue

            -1 - Cancelado
         */
        public static int IdPedido;
        /// <summary>
        /// Holds the selected order and is set before Pedido_Info_Page is pushed, whether the order
        /// came from a tap or from a push id.
        /// </summary>
        public static EntidadePedidoResumido PedidoResumido;


        BaseServer http;
        /// <summary>
        /// Stays null until the first successful response, and GetEntidadePedido returns null while
        /// it is null.
        /// </summary>
        List<EntidadePedidoResumido> EntidadePedidos;
        
        /// <summary>
        /// Remembers the last tapped cell so that its highlight can be reset to white when another
        /// cell is tapped.
        /// </summary>
        ViewCell Item_viewCell;

        public MeusPedidos_Page()
        {
            http = new BaseServer();
            InitializeComponent();
            // Both grids start hidden, and the first response (or a missing user id) decides which
            // one to show.
            Main_Grid.IsVisible = false;
            Dialog_SemPedidos_Grid.IsVisible = false;
            
            Load_ActivityIndicator.Color = Stylesheet.DefaultBackgroundColor;
        }
        
        protected override void OnAppearing()
        {
            // The new thread only posts the work back to the main thread, so the user check and
            // the UI changes below run on the UI thread.
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // An empty UserID means nobody is signed in, so no request is made and the
                    // no-orders panel is shown instead.
                    if (StorageUsuario.UserID != "")
                    {
                        RecuperaPedidos_Web();
                    }
                    else
                    {
                        SetDialogoSemPedidos();
                    }
                });
            }).Start();
                        
            base.OnAppearing();
        }

        #region Recupera pedidos do usuario

        private void RecuperaPedidos_Web()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Shows the overlay before the request starts; the completion handler
                        // hides it again, including when errors occur.
                        DialogProgress(true);

                        try
                        {
                            var url = http.GetUrl("Pedidos.svc/getPedidos");

                            // The request body carries the user id under the key codUsuario,
                            // serialized as an int.
                            var json = JsonManager.PostSerialize("codUsuario", StorageUsuario.UserID, typeof(int));

                            // A new BaseServer is created for each request, so the completion
                            // handler below is attached to that request's own web client.
                            http = new BaseServer();
                            http.CreateWebClientPOST();
                            http.proxy.UploadStringAsync(new Uri(url), "POST", json);
                            http.proxy.UploadStringCompleted += RecuperaPedidos_UploadStringCompleted;
                        }
                        catch (Exception)
                        {
                            // The overlay is hidden here because the completion handler, which
                            // normally hides it, will not be reached for this request.
                            DialogProgress(false);
                            DisplayAlert("Atenção", "Não foi possível recuperar os produtos.", "Ok");
                        }

                    });
                }).Start();
            }
            else
            {
                // When offline, no overlay is shown and the current list, if any, is left as it
                // is.
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void RecuperaPedidos_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Reading e.Result throws if the upload failed or was cancelled, which
                        // sends control to the catch block with the same alert.
                        EntidadePedidos = JsonManager.DeserializeObject<List<EntidadePedidoResumido>>(e.Result, "result") as List<EntidadePedidoResumido>;

                        if (EntidadePedidos != null)
                        {
                            if (EntidadePedidos.Count > 0)
                            {
                                // Esconde dialogo sem pedidos
                                Dialog_SemPedidos_Grid.IsVisible = false;
                                // A non-empty list swaps the no-orders panel for the main grid
                                // before the items are bound.
                                Main_Grid.IsVisible = true;

                                // Trata a propriedade com cor e o texto de status do pedido
                                TrataEntidadePedidoResumido(EntidadePedidos);

                                // ItemsSource is set only after the status text and color are
                                // filled in, so the bound cells show those values.
                                Pedidos_ListView.ItemsSource = EntidadePedidos;

                                // The push check runs only after EntidadePedidos is filled,
                                // because the lookup searches that list.
                                VerificaExistenciaDePushIdPedido();
                            }
                            else
                            {
                                // Exibe dialogo sem pedidos
                                SetDialogoSemPedidos();
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível carregar seus PEDIDOS.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar seus PEDIDOS.", "Ok");
                    }

                    // Runs after both the success and error paths, so every response hides the
                    // overlay.
                    DialogProgress(false);
                });
            }).Start();
        }

        /*
         * Verifica se o usuario veio da pagina de detalhes do pedido via push notification
         */
        private void VerificaExistenciaDePushIdPedido()
        {
            // Se for maior que 0, o usuário veio de PUSH NOTIFICATION sobre o status do pedido
            if (IdPedido > 0)
            {
                // Example: if IdPedido is 57 and the list contains order 57, that order opens. If
                // there is no match, nothing opens. Either way IdPedido is reset to 0, so the
                // order is not reopened on the next appearance.
                EntidadePedidoResumido entidPedidoResumido = GetEntidadePedido(IdPedido);

                if (entidPedidoResumido != null)
                {
                    PedidoResumido = entidPedidoResumido;

                    AbrePaginaPedido();
                }
            }

            // Reinicia para 0
            IdPedido = 0;
        }

        private EntidadePedidoResumido GetEntidadePedido(int idPedido)
        {
            if (EntidadePedidos != null)
            {
                // A linear search that returns the first order with a matching id.
                foreach (EntidadePedidoResumido entidPedido in EntidadePedidos)
                {
                    if (entidPedido.IdPedido == idPedido)
                    {
                        return entidPedido;
                    }
                }
            }

            return null;
        }

        /*
         * Exibe dialogo informando que o usuario não possui pedidos ou não esta logado
         */
        private void SetDialogoSemPedidos()
        {
            Main_Grid.IsVisible = false;
            Dialog_SemPedidos_Grid.IsVisible = true;
        }

        /*
         * Preenche a propriedade que guarda a cor de cada status
         */
        private void TrataEntidadePedidoResumido(List<EntidadePedidoResumido> pedidos)
        {
            foreach (EntidadePedidoResumido entidade in pedidos)
            {
                // Both the text and the color are stored on each entity so the list cells can bind
                // to them directly.
                entidade.NomeStatusPedido = GetSituacao(entidade.StatusPedido, entidade.IsRetirarLoja);
                entidade.CorStatusPedido = SetColorLabelSituacao(entidade.StatusPedido);
            }
        }

        #endregion

        #region Configura situação do pedido

        /// <summary>
        /// Maps the status codes listed at the top of the class to text. Any other code gives an
        /// empty string.
        /// </summary>
        private string GetSituacao(short situacaoId, bool IsRetirarLoja)
        {
            string situacao = string.Empty;

            switch (situacaoId)
            {
                case -1:
                    situacao = "Cancelado";
                    break;
                case 0:
                    situacao = "Pendente";
                    break;
                case 1:
                    situacao = "Em separação";
                    break;
                case 2:
                    // Example: status 2 with IsRetirarLoja true gives "Aguardando retirada", and
                    // with false gives "Em rota de entrega".
                    situacao = (IsRetirarLoja ? "Aguardando retirada" : "Em rota de entrega");
                    break;
                case 3:
                    situacao = "Entregue";
                    break;
            }

            return situacao;
        }

        private Color SetColorLabelSituacao(short situacaoId)
        {
            // Black is the fallback color for any code outside -1 to 3.
            Color cor = Color.Black;

            switch (situacaoId)
            {
                case -1:
                    cor = Color.Red;
                    break;
                case 0:
                    cor = Color.DarkGray;
                    break;
                case 1:
                    cor = Color.Blue;
                    break;
                case 2:
                    cor = Color.Orange;
                    break;
                case 3:
                    cor = Color.Green;
                    break;
            }

            return cor;
        }

        #endregion

        #region Item tapped

        private void MeusPedidos_ViewCell_Tapped(object sender, EventArgs e)
        {
            if (Item_viewCell != null)
            {
                Item_viewCell.View.BackgroundColor = Color.White;
            }

            // The sender is cast to ViewCell, so this handler must be attached to a ViewCell's
            // Tapped event.
            Item_viewCell = (ViewCell)sender;
            // The newly tapped cell takes the app's default background color, and the previous one
            // was reset to white just above.
            Item_viewCell.View.BackgroundColor = Stylesheet.DefaultBackgroundColor;
        }

        private async void Pedidos_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // When offline, the alert is shown and no navigation happens, even though the list is
            // already loaded.
            if (CrossConnectivity.Current.IsConnected)
            {
                EntidadePedidoResumido entidPedidoResumido = e.Item as EntidadePedidoResumido;

                if (entidPedidoResumido != null)
                {
                    // The order is stored in the static field before navigation, just as in the
                    // push path.
                    PedidoResumido = entidPedidoResumido;

                    AbrePaginaPedido();
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private async void AbrePaginaPedido()
        {
            // Pushes the detail page onto this page's navigation stack. Because the method is
            // async void, callers do not wait for the push to finish.
            await Navigation.PushAsync(new Pedido_Info_Page());
        }

        #endregion

        #region Dialog Progress

        /*
         * Exibe dialog de progresso
         */
        private void DialogProgress(bool status)
        {
            // Exibe tela em branco cobrindo a tela
            Progress_Dialog.IsVisible = status;

            // Exibe ActivityIndicator
            Load_ActivityIndicator.IsRunning = status;
        }

        #endregion

        #region Refreshing

        private void Pedidos_ListView_Refreshing(object sender, EventArgs e)
        {
            // The list's own refresh spinner is cleared at once, and the progress overlay shown by
            // RecuperaPedidos_Web signals the reload instead.
            Pedidos_ListView.IsRefreshing = false;

            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Goes through the same connectivity check and request as the first load, so
                    // an offline refresh only shows the no-connection alert.
                    RecuperaPedidos_Web();
                });
            }).Start();
        }

        #endregion
    }
}
