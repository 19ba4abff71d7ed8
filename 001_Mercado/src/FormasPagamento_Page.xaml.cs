using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormasPagamento_Page : ContentPage
    {
        /// <summary>
        /// Last tapped cell and its label. They stay null until the first tap, so the first tap has
        /// nothing to restore.
        /// </summary>
        ViewCell FormaPagamento_viewCell;
        Label NomePagamento;

        /// <summary>
        /// One BaseServer per page. Its proxy is created again on every request.
        /// </summary>
        private readonly BaseServer http = new BaseServer();
        public FormasPagamento_Page()
        {
            InitializeComponent();
            // Loading starts from the constructor, so each page instance queries the server once
            // and there is no later reload.
            RecuperaFormasPagamento_Server();
        }

        /// <summary>
        /// Busca as formas de pagamento cadastradas através do servidor
        /// </summary>
        private void RecuperaFormasPagamento_Server()
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                // The overlay shown here is hidden in the catch below or at the end of the
                // completion handler.
                DialogProgress(true);
                //busca as formas de pagamento cadastradas para a empresa no servidor
                try
                {
                    // The flag is read from a static field on FinalizaPedido_Page, so it must be
                    // set before this page is created.
                    var url = http.GetUrl(string.Format("Pedidos.svc/getFormasPagamento?codEmpresa={0}&permiteEntrega={1}", StorageEmpresa.IdEmpresa, FinalizaPedido_Page.isRetiradaLojaFromFinalizaPedido));
                    http.CreateWebClientGET();
                    http.proxy.DownloadStringAsync(new Uri(url));
                    http.proxy.DownloadStringCompleted += FormasPagamento_DownloadStringCompleted;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível recuperar as formas de pagamento.", "Ok");
                }

            }
            else
            {
                // When offline, no overlay is shown and nothing retries; the user has to open the
                // page again.
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }
        /// <summary>
        /// Status da requisição dos dados. Aqui os dados podem ser capturados com o evento e.Result, além das informações 
        /// do tipo de retorno.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormasPagamento_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            //configura a thread usada para carregar os itens asincronamente
            Thread thread = new Thread(delegate ()
            {
                //carrega os items na thread principal
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Reading e.Result throws when the download failed or was cancelled, and the
                    // catch turns that into the same alert as an unreadable reply.
                    try
                    {
                        //oculta o aviso de formas de pagamento indisponíveis
                        SemFormaPagamento_Grid.IsVisible = false;

                        //converte o retorno json em objeto
                        List<EntidadeFormaPagamento> lista = JsonManager.DeserializeObject<List<EntidadeFormaPagamento>>(e.Result, "result") as List<EntidadeFormaPagamento>;
                        //verifica se tem dados a serem exibidos.
                        if (lista != null)
                        {
                            //verifica se a lista tem itens
                            if (lista.Count > 0)
                            {
                                // Clearing ItemsSource first drops the old cells before the new
                                // list is bound.
                                this.FormaPagamento_ListView.ItemsSource = null;
                                this.FormaPagamento_ListView.ItemsSource = lista;
                            }
                            //formas de pagamento indisponíveis                            
                            else
                            {
                                // An empty list leaves any earlier ItemsSource in place and shows
                                // the notice grid over it.
                                SemFormaPagamento_Grid.IsVisible = true;
                            }
                        }
                        else
                        {
                            // A null result means the "result" payload could not be read as a
                            // list.
                            DisplayAlert("Atenção", "Não foi possível carregar as FORMAS DE PAGAMENTO.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar as FORMAS DE PAGAMENTO.", "Ok");
                    }
                    // This runs on every path, including failures, so the overlay is always hidden
                    // once the reply arrives.
                    DialogProgress(false);
                });
            })
            //usada na medida em que as threads terminarem de processar, todas também serão finalizadas, 
            //evitando que se algo acontecer com o app esta thread continue em execução
            { IsBackground = true };
            //inicia a thread
            thread.Start();
        }

        

        /// <summary>
        /// Exibi ou oculta DIALOG de progresso
        /// </summary>
        private void DialogProgress(bool status)
        {
            // The overlay and the spinner are always switched together.
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }
        /// <summary>
        /// Método chamado ao clicar em um item do listview para destaca-lo e trocar o seu texto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormaPagamento_ViewCell_Tapped(object sender, EventArgs e)
        {
            //volta os itens para suas configurações padrões
            if (FormaPagamento_viewCell != null)
            {
                //muda o background da celular para branco
                FormaPagamento_viewCell.View.BackgroundColor = Color.White;
                // These restore the previous cell's label to the normal gray, size 14 style before
                // the new cell is highlighted.
                NomePagamento.FontAttributes = FontAttributes.None;
                NomePagamento.TextColor = Color.Gray;
                NomePagamento.FontSize = 14;
            }
            //pega o item selecionado no listview
            FormaPagamento_viewCell = (ViewCell)sender;
            //muda o background da celular para a cor padrão
            FormaPagamento_viewCell.View.BackgroundColor = Stylesheet.DefaultBackgroundColor;
            // FindByName searches the tapped cell's own template, so each cell returns its own
            // label and never another row's.
            NomePagamento = FormaPagamento_viewCell.FindByName<Label>("NomePagamento");
            NomePagamento.FontAttributes = FontAttributes.Bold;
            NomePagamento.TextColor = Color.White;
            // The highlighted label is one point larger than the normal 14.
            NomePagamento.FontSize = 15;
        }
    }
}
