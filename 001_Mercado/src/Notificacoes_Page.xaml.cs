/*
 * Shows the push notifications stored on the server for the current user and company, lets the
 * user read one in a dialog, and marks it as read on the server and then locally. Loading posts a
 * JSON body asynchronously, and the completion handler fills the shared mensagens list, switches
 * between the list and the empty-state grid, rebinds the ListView and sends the unread count to
 * the side menu. Each background thread here only queues work back onto the main thread, so every
 * UI update runs there. The static main reference points at the page from construction until it
 * disappears.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;

namespace Mercado {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notificacoes_Page : ContentPage {

        BaseServer http = new BaseServer();
        List<EntidadeMensagemNotificacao> mensagens;
        /// <summary>
        /// Set on construction and cleared in OnDisappearing, so other code can reach this page
        /// only while it is on screen.
        /// </summary>
        public static Notificacoes_Page main;
        /// <summary>
        /// Last tapped cell, kept so its highlight can be removed when another cell is tapped.
        /// </summary>
        ViewCell Notificacao_viewCell;


        public Notificacoes_Page() {
            InitializeComponent ();
            InicializaPagina();
        }

        void InicializaPagina() {
            main = this;
            RecuperarNotificacoes_Web();
        }
        
        protected override void OnDisappearing() {
            main = null;
            base.OnDisappearing();
        }

        void Notificacoes_ListView_Refreshing(object sender, EventArgs e) {
            RecuperarNotificacoes_Web();
            // The pull-to-refresh spinner is stopped as soon as the request starts, not when the
            // response arrives; the loading overlay covers the wait instead.
            DialogoRefreshingListView(false);
        }

        void Notificacoes_ListView_ItemTapped(object sender, ItemTappedEventArgs e) {
            EntidadeMensagemNotificacao msg = (e.Item as EntidadeMensagemNotificacao);
            if(msg != null) {
                // The dialog is not awaited, so marking the message as read runs alongside it.
                DialogoDeMensagem(msg);
                SetMensagemNaoLida(msg);
            }
        }
        
        public void RecuperarNotificacoes_Web() {
            if(CrossConnectivity.Current.IsConnected) {
                Thread thread = new Thread(() => {
                    Device.BeginInvokeOnMainThread(() => {
                        DialogoCarregando(true);
                        try {
                            string UriGetNotificacoes = http.GetUrl("Pessoas.svc/getTodasNotificacoesPush");
                            string json = JsonManager.PostSerialize("dcDispositivo", GetDCDispositivoPush(), typeof(DCDispositivoPush));
                            // The URL was read from the previous instance; each request then gets
                            // a fresh client, and the handler is attached only to that client's
                            // proxy.
                            http = new BaseServer();
                            http.CreateWebClientPOST();
                            http.proxy.UploadStringAsync(new Uri(UriGetNotificacoes), "POST", json);
                            http.proxy.UploadStringCompleted += new UploadStringCompletedEventHandler(RespostaWeb_RecuperarNotificacoes);
                        }
                        catch(Exception){
                            // When this setup fails, the completion handler never runs, so the
                            // overlay must be closed here.
                            DialogoCarregando(false);
                            DisplayAlert("Atenção", "Não foi possível carregar  as notificações.","Ok");
                        }
                    });
                });
                thread.Start();
            }else {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        void RespostaWeb_RecuperarNotificacoes(object sender, UploadStringCompletedEventArgs e) {
            Thread thread = new Thread(() => {
                Device.BeginInvokeOnMainThread(() => {
                    try {
                        // Reading e.Result throws when the request failed or was cancelled, which
                        // lands in the catch below. A non-list value under "result" gives null,
                        // which leaves the list and grids untouched but sets the unread count to
                        // 0.
                        mensagens = JsonManager.DeserializeObject<List<EntidadeMensagemNotificacao>>(e.Result, "result") as List<EntidadeMensagemNotificacao>;
                        SetVisibilidadeMensagemSemNotificacoesGrid();
                        SetMensagensNoControleListView();
                    }catch(Exception) {
                        DisplayAlert("Atenção", "Não foi possível carregar as notificações.", "Ok");
                    }
                    // Runs on both success and failure, so the overlay set by
                    // RecuperarNotificacoes_Web is always closed.
                    DialogoCarregando(false);
                });
            });
            thread.Start();
        }

        DCDispositivoPush GetDCDispositivoPush() {
            DCDispositivoPush d = new DCDispositivoPush {
                CodCliente = StorageUsuario.GetUserId(),
                CodEmpresa = StorageEmpresa.IdEmpresa
            };
            return d;
        }

        /// <summary>
        /// Counts entries whose IsLida is false: three messages with one read gives 2, and a null
        /// list gives 0.
        /// </summary>
        int GetQuantidadeMensagensLocalNaoLidas() {
            int cont = 0;
            if(mensagens != null) {
                foreach(EntidadeMensagemNotificacao m in mensagens) {
                    if(m.IsLida == false)
                        cont++;
                }
            }
            return cont;
        }

        void SetMensagensNoControleListView() {
            if(mensagens != null) {
                // Clearing the source first makes the ListView reload even when the same list
                // instance, with changed IsLida values, is assigned again.
                Notificacoes_ListView.ItemsSource = null;
                Notificacoes_ListView.ItemsSource = mensagens;
            }
            AtualizaQuantidadeMensagemNaoLidaNoControleDaAbaLateralDaHome(GetQuantidadeMensagensLocalNaoLidas());
        }

        void SetVisibilidadeMensagemSemNotificacoesGrid() {
            // A null list leaves both grids as they were.
            if(mensagens != null) {
                if(mensagens.Count == 0) {
                    Main_Grid.IsVisible = false;
                    MensagemSemNotificacoes_Grid.IsVisible = true;
                }else {
                    Main_Grid.IsVisible = true;
                    MensagemSemNotificacoes_Grid.IsVisible = false;
                }
            }
        }

        async void SetMensagemNaoLida(EntidadeMensagemNotificacao msg) {
            // Already-read messages make no server call.
            if(msg.IsLida == false) {
                DialogoCarregando(true);
                // Local state changes only when the server confirms; on false the message stays
                // unread and only the overlay is closed.
                if(await new GerenciaUsuarioOneSignal().SetNotificacaoLida(msg.CodNotificacao)) {
                    SetMensagemLocalComoLida(msg.CodNotificacao);
                    SetMensagensNoControleListView();
                }
                DialogoCarregando(false);
            }
        }

        void SetMensagemLocalComoLida(int codNotificacao) {
            if(mensagens != null) {
                foreach(EntidadeMensagemNotificacao m in mensagens) {
                    if(m.CodNotificacao == codNotificacao) {
                        m.IsLida = true;
                        m.DataLeitura = DateTime.Now;
                        // Only the first entry with a matching code is marked.
                        break;
                    }
                }
            }
        }

        async void DialogoDeMensagem(EntidadeMensagemNotificacao msg) {
            await DisplayAlert(msg.Assunto, msg.Mensagem, "Ok");
        }

        void DialogoRefreshingListView(bool valor) {
            Notificacoes_ListView.IsRefreshing = valor;
        }

        void DialogoCarregando(bool valor) {
            Progress_Dialog.IsVisible = valor;
            Load_ActivityIndicator.IsRunning = valor;
        }

        void AtualizaQuantidadeMensagemNaoLidaNoControleDaAbaLateralDaHome(int quantidade) {
            Thread thread = new Thread(() => {
                Device.BeginInvokeOnMainThread(() => {
                    // Atualizando a quantidade de mensagens na HomePage
                    if(CategoriasMasterDetailPageMaster.menuLateral != null) {
                        CategoriasMasterDetailPageMaster.menuLateral.SetQuantidadeMensagemNaoLida(quantidade);
                    }
                });
            }) { IsBackground = true };
            thread.Start();
        }

        void Notificacoes_ViewCell_Tapped(object sender, EventArgs e){
            
            if(Notificacao_viewCell != null) {
                // Restores white on the previous cell before highlighting the newly tapped one.
                Notificacao_viewCell.View.BackgroundColor = Color.White;
            }
            Notificacao_viewCell = (ViewCell) sender;
            Notificacao_viewCell.View.BackgroundColor = Stylesheet.DefaultBackgroundColor;
        }

    }
}
