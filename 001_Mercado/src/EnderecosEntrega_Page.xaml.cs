/*
 * Loads a list of addresses from a web service and lets the user pick one. When the page is built
 * it clears the static selection, and CheckData then chooses a source from a static flag on
 * FinalizaPedido_Page. That source is either the store's pickup addresses, looked up by company
 * id, or the user's delivery addresses, looked up by user id. Each request posts a JSON body
 * through a new BaseServer client, and its completion handler moves to the main thread, reads the
 * "result" list and binds it to the single ListView. Tapping a row stores that item in the static
 * field and pops the page, so the calling page reads the choice from there.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace Mercado {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EnderecosEntrega_Page : global::Xamarin.Forms.ContentPage {
        /// <summary>
        /// Holds the tapped item, which is an EntidadeEndereco or an EntidadeEnderecoResumido
        /// depending on which list was loaded. It is null until a row is tapped.
        /// </summary>
        public static object EnderecoSelecionado;

        /// <summary>
        /// Reassigned before each request, so every request gets its own web client; the URL is
        /// built from the instance that existed before the reassignment.
        /// </summary>
        private BaseServer http = new BaseServer();
        private BaseServer server = new BaseServer();

        public EnderecosEntrega_Page() {
			InitializeComponent ();
            // Cleared so that a choice from an earlier visit is not read back if the user leaves
            // without tapping a row.
            EnderecoSelecionado = null;
            CheckData();
        }

        // Server Enderecos da Empresa
        void RecuperaEnderecosEmpresa_Server()
        {
            // When offline this method does nothing, because CheckData has already shown the
            // offline alert.
            if (CrossConnectivity.Current.IsConnected == true)
            {
                // Shows the progress overlay. It is hidden again in the catch block or after the
                // completion handler starts its thread.
                DialogProgress(true);
                try
                {
                    // Serializa em formato json os dados para o post
                    string url = http.GetUrl("Empresa.svc/getEnderecosFiliais");
                    // The body carries the company id as an int under the key codEmpresa.
                    string postJsonSerialized = JsonManager.PostSerialize("codEmpresa", StorageEmpresa.IdEmpresa, typeof(int));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    // UploadStringAsync returns at once, and the response arrives later through
                    // UploadStringCompleted.
                    http.proxy.UploadStringAsync(new Uri(url), "POST", postJsonSerialized);
                    http.proxy.UploadStringCompleted += RecuperaEnderecosEmpresa_UploadStringCompleted;
                }
                catch (Exception)
                {
                    // Errors raised while building or starting the request end up here.
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                }
            }
        }
        private void RecuperaEnderecosEmpresa_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(delegate ()
            {
                // The ListView and DisplayAlert are touched inside this main-thread callback.
                Device.BeginInvokeOnMainThread(delegate ()
                {
                    try
                    {
                        // Reading e.Result throws when the request failed or was cancelled, so
                        // network errors also reach the catch below. The list is read from the
                        // "result" property of the response.
                        List<EntidadeEnderecoResumido> enderecos = JsonManager.DeserializeObject<List<EntidadeEnderecoResumido>>(e.Result, "result") as List<EntidadeEnderecoResumido>;

                        // Array de enderecos válido?
                        if (enderecos != null)
                        {
                            // preenche a página com os dados
                            SetRefreshListViewEmpresa(enderecos);
                            // An empty list is still bound, which clears the view, and then the
                            // user is told there are no addresses.
                            if (enderecos.Count == 0)
                            {
                                DisplayAlert("Meus endereços", "Não há endereço cadastrado! \n\nVolte e toque no icone (+) para adicionar um novo endereço." , "Ok");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                        }
                        
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                    }
                });
            })).Start();
            // Runs on the calling thread as soon as the new thread starts, not after the list has
            // been bound.
            DialogProgress(false);
        }

        // Server Enderecos do usuário
        void RecuperaEnderecosUsuario_Server()
        {
            if (CrossConnectivity.Current.IsConnected == true)
            {
                DialogProgress(true);
                try
                {
                    // Serializa em formato json os dados para o post
                    string url = http.GetUrl("Enderecos.svc/getEnderecos");
                    // The body carries the user id under the key codUsuario.
                    string postJsonSerialized = JsonManager.PostSerialize("codUsuario", StorageUsuario.UserID, typeof(int));

                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(url), "POST", postJsonSerialized);
                    http.proxy.UploadStringCompleted += RecuperaEnderecosUsuario_UploadStringCompleted;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                }
            }
        }
        private void RecuperaEnderecosUsuario_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(new ThreadStart(delegate ()
            {
                Device.BeginInvokeOnMainThread(delegate ()
                {
                    try
                    {
                        List<EntidadeEndereco> enderecos = JsonManager.DeserializeObject<List<EntidadeEndereco>>(e.Result, "result") as List<EntidadeEndereco>;
                        
                        if (enderecos != null)
                        {
                            // Must run before binding so that the combined display strings exist
                            // when the cells render.
                            TrataEntidadeEndereco(enderecos);

                            // preenche a página com os dados
                            SetRefreshListViewCliente(enderecos);
                            if (enderecos.Count == 0)
                            {
                                DisplayAlert("Meus endereços", "Não há endereço cadastrado!", "Ok");
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                        }
                    }
                    catch(Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                    }
                });
            })).Start();
            DialogProgress(false);
        }

        // Trata Entidade Endereços
        private void TrataEntidadeEndereco(List<EntidadeEndereco> enderecos)
        {
            foreach (var item in enderecos)
            {
                item.Bairro = item.Bairro;
                item.Complemento = item.Complemento;
                // For example, Logradouro "Rua A" and Numero "10" give "Rua A, 10".
                item.LogradouroNumero = string.Format("{0}, {1}", item.Logradouro, item.Numero);
                // For example, Bairro "Centro", Cidade "Campinas" and Estado "SP" give "Centro -
                // Campinas/SP".
                item.BairroCidadeEstado = string.Format("{0} - {1}/{2}", item.Bairro, item.Cidade, item.Estado);
                // With Complemento "Apto 2" the result is "Centro - Apto 2". With an empty
                // Complemento the text "Centro " is trimmed to "Centro".
                item.BairroComplemento = string.Format("{0} {1}", item.Bairro, !string.IsNullOrEmpty(item.Complemento) ? string.Format("- {0}", item.Complemento) : "").Trim();
            }
        }

        // Atualiza a interface
        private void SetRefreshListViewCliente(List<EntidadeEndereco> enderecos) {

            // Connectivity is checked again here. If the device went offline, the list that was
            // just loaded is not shown and an alert appears instead.
            if (CrossConnectivity.Current.IsConnected == true)
            {
                // The old source is cleared before the new list is assigned, so the view rebinds
                // from scratch.
                Enderecos_ListView.ItemsSource = null;
                Enderecos_ListView.ItemsSource = enderecos;
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// Unlike the user version, this method binds without checking connectivity.
        /// </summary>
        private void SetRefreshListViewEmpresa(List<EntidadeEnderecoResumido> enderecos)
        {
            // Atualiza grid com a lista de itens
            Enderecos_ListView.ItemsSource = null;
            Enderecos_ListView.ItemsSource = enderecos;
        }

        //Cast endereço de entrega
        private DCEndereco CastEnderecoToDCEndereco(Endereco endereco)
        {
            // PessoaId comes from parsing the stored UserID string, and int.Parse throws
            // FormatException if that string is not numeric. IsPrincipal is always set to true and
            // Observacao is always empty.
            return new DCEndereco()
            {
                EnderecoId = endereco.Id,
                PessoaId = int.Parse(StorageUsuario.UserID),
                CEP = endereco.Cep,
                Logradouro = endereco.Logradouro,
                Bairro = endereco.Bairro,
                Numero = endereco.Numero,
                Complemento = endereco.Complemento,
                Cidade = endereco.Logradouro,
                Estado = endereco.Uf,
                IsPrincipal = true,
                Observacao = ""
            };
        }

        private void Enderecos_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // User addresses are EntidadeEndereco; store addresses are EntidadeEnderecoResumido.
            EnderecoSelecionado = e.Item;
            JsonManager.PostSerialize("dcEndereco", e.Item as EntidadeEndereco, typeof(EntidadeEndereco));
            // Returns to the previous page, which can then read EnderecoSelecionado.
            Navigation.PopAsync();
        }
        
        private void ViewCell_Tapped(object sender, System.EventArgs e)
        {
            // The direct cast throws if the sender is not a ViewCell. The tapped cell gets the
            // default background, and its NomeEndereco label becomes bold, white and 14 points.
            var _viewCell = (ViewCell)sender;
            _viewCell.View.BackgroundColor = Stylesheet.DefaultBackgroundColor;
            var _labelEndereco = _viewCell.FindByName<Label>("NomeEndereco");
            _labelEndereco.FontAttributes = FontAttributes.Bold;
            _labelEndereco.TextColor = Color.White;
            _labelEndereco.FontSize = 14;
        }
        #region Methods
        private void DialogProgress(bool status)
        {
            // The overlay and the activity indicator are always switched on and off together.
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }

        private void CheckData() 
        {
            if (CrossConnectivity.Current.IsConnected == true)
            {
                // This flag, set by FinalizaPedido_Page, picks store pickup addresses over the
                // user's delivery addresses, and the page title follows that choice.
                if (FinalizaPedido_Page.isRetiradaLojaFromFinalizaPedido == true)
                {
                    Title = "Endereços de retirada";
                    RecuperaEnderecosEmpresa_Server();
                }
                else
                {
                    Title = "Endereços de entrega";
                    RecuperaEnderecosUsuario_Server();
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }            
        }
        #endregion
    }
}
