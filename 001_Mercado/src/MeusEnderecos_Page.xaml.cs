/*
 * Shows the signed-in user's saved addresses and lets them set one as principal, delete one, or
 * open the page for adding a new one. The constructor decides between loading the list and showing
 * the empty-state panel. Loading posts the user id to the web service and fills the ListView from
 * the reply, converting each server entity to an Endereco. Tapping an item opens an action sheet,
 * and each action posts the address id. When that call succeeds, the list is fetched again. All
 * requests share the http field, and the progress overlay is shown when a request starts and
 * hidden when its completion handler ends.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeusEnderecos_Page : ContentPage
    {
        /// <summary>
        /// Created in LoadEnderecos before each connectivity check.
        /// </summary>
        private EnderecoViewModel enderecoViewModel { get; set; }

        /// <summary>
        /// Holds the last list built from a server reply. It stays null until the first successful
        /// non-empty load, and DeleteEndereco uses that null as a guard.
        /// </summary>
        private List<Endereco> EnderecosLista;
        /// <summary>
        /// Shared web client wrapper. RecuperaEnderecos_Server replaces it with a new instance, and
        /// the delete and set-principal calls then reuse whichever instance is current.
        /// </summary>
        BaseServer http = new BaseServer();

        public MeusEnderecos_Page()
        {
            InitializeComponent();

            // Both panels start hidden, so nothing shows until the load result or the empty-state
            // check picks one.
            Main_Grid.IsVisible = false;

            Dialog_SemEnderecos_Grid.IsVisible = false;

            // The worker thread only posts the work back to the main thread, so the check runs on
            // the UI thread after the constructor has returned.
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // With no stored user id there is nothing to request, so the empty-state panel
                    // is shown without a network call.
                    if (StorageUsuario.UserID != "")
                    {
                        LoadEnderecos();
                    }
                    else
                    {
                        SetDialogoSemEnderecos();
                    }
                });
            }).Start();
        }

        /// <summary>
        /// Carrega os endereços do cliente.
        /// </summary>
        private void LoadEnderecos()
        {
            enderecoViewModel = new EnderecoViewModel();

            // When offline, only an alert is shown and both panels stay hidden.
            if (CrossConnectivity.Current.IsConnected)
            {
                RecuperaEnderecos_Server();
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// Passa o endereço "clicado" pelo OnAlertYesNoClicked
        /// </summary>
        private void Enderecos_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Endereco endereco = e.Item as Endereco;

            // e.Item is cast with "as", so an item that is not an Endereco arrives here as null
            // and gets the alert instead.
            if(endereco != null)
            {
                OnAlertYesNoClicked(endereco);
            }
            else
            {
                DisplayAlert("Atenção", "Não foi possível recuperar o endereço.", "Ok");
            }
        }

        /// <summary>
        /// Lança uma caixa de mensagem para escolha da ação que o usuário deseja fazer com o endereço.
        /// </summary>
        /// <param name="endereco"> O objeto do endereço </param>
        async void OnAlertYesNoClicked(Endereco endereco)
        {
            // Cancel and destruction buttons are passed as null, so the sheet has three plain
            // buttons. Choosing "Sair" or dismissing the sheet matches neither branch below, and
            // nothing happens.
            string action = await DisplayActionSheet(String.Format("O que deseja fazer com o endereço: {0}?", endereco.Logradouro),
                null, null, "Definir como principal", "Excluir", "Sair");

            if (action == "Definir como principal")
            {
                SetEnderecoPrincipal_WebService(endereco.Id);
            }
            else if (action == "Excluir")
            {
                DeleteEndereco(endereco);
            }
        }

        /// <summary>
        /// Remove um item do banco
        /// </summary>
        private void DeleteEndereco(Endereco endereco)
        {
            // The delete request is sent only after at least one non-empty list has loaded on this
            // page.
            if(EnderecosLista != null)
            {
                Deletar_WebService(endereco.Id);
            }
        }

        /// <summary>
        /// Atualiza a ListView
        /// </summary>
        private void SetRefreshListView(List<Endereco> enderecos)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Clearing ItemsSource first makes the ListView drop its current rows before it
                // binds the new list. When offline, the received list is not shown and an alert
                // appears instead.
                Enderecos_ListView.ItemsSource = null;
                Enderecos_ListView.ItemsSource = enderecos;
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        #region WEB_SERVICE

        /// <summary>
        /// WEB_SERVICE: Recupera os enedereços salvos do usuário
        /// </summary>
        private void RecuperaEnderecos_Server()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // The overlay is turned on before the request and turned off either in the catch
                // below or at the end of the completion handler.
                DialogProgress(true);

                try
                {
                    string url = http.GetUrl("Enderecos.svc/getEnderecos");

                    // Builds the POST body from a single codUsuario field, passing int as its
                    // type.
                    string input = JsonManager.PostSerialize("codUsuario", StorageUsuario.UserID, typeof(int));

                    // A fresh BaseServer is created after the URL has been built from the previous
                    // one, so the handler below is attached to a new proxy.
                    http = new BaseServer();
                    http.CreateWebClientPOST();

                    http.proxy.UploadStringAsync(new Uri(url), "POST", input);
                    http.proxy.UploadStringCompleted += RecuperaUsuario_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                }
            }
        }

        /// <summary>
        /// RecuperaUsuario_UploadStringCompleted
        /// </summary>
        private void RecuperaUsuario_UploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            try
            {
                // e.Result throws when the request failed, and the catch below turns that into the
                // same alert as a null list.
                List<EntidadeEndereco> enderecos = JsonManager.DeserializeObject<List<EntidadeEndereco>>(e.Result, "result") as List<EntidadeEndereco>;

                if (enderecos != null)
                {
                    // An empty reply shows the empty-state panel rather than an empty ListView.
                    if (enderecos.Count > 0)
                    {
                        Dialog_SemEnderecos_Grid.IsVisible = false;
                        Main_Grid.IsVisible = true;

                        SetRefreshListView(CastListEntidadeEnderecoToEndereco(enderecos));
                    }
                    else
                    {
                        SetDialogoSemEnderecos();
                    }
                }
                else
                {
                    DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Atenção", "Não foi possível carregar os endereços.", "Ok");
            }

            // Runs after both the success and failure paths, so the overlay is always hidden once
            // the reply is handled.
            DialogProgress(false);
        }

        /// <summary>
        /// Exibe a mensagem de que não há endereços salvos.
        /// </summary>
        private void SetDialogoSemEnderecos()
        {
            Main_Grid.IsVisible = false;
            Dialog_SemEnderecos_Grid.IsVisible = true;
        }

        /// <summary>
        /// Converte uma lista do tipo 'List<EntidadeEndereco>' para uma 'List<Endereco>', 
        /// onde 'EntidadeEndereco' é uma classe de conexão do cliente com o servidores WEB para a troca de informação.
        /// </summary>
        /// <param name="enderecos"> Lista que contém os endereços recebidos do servidor. </param>
        private List<Endereco> CastListEntidadeEnderecoToEndereco(List<EntidadeEndereco> enderecos)
        {
            // Replaces the field on every call, so EnderecosLista always matches the last list
            // bound to the ListView.
            EnderecosLista = new List<Endereco>();

            foreach (var item in enderecos)
            {
                // Maps fields one to one, renaming Cidade to Localidade, Estado to Uf and
                // IsPrincipal to IsEnderecoPrincipal. For example, three entities in the reply
                // become three Endereco objects in the same order.
                Endereco endereco = new Endereco()
                {
                    Id = item.EnderecoId,
                    Cep = item.CEP,
                    Logradouro = item.Logradouro,
                    Numero = item.Numero,
                    Bairro = item.Bairro,
                    Complemento = item.Complemento,
                    Localidade = item.Cidade,
                    Uf = item.Estado,
                    IsEnderecoPrincipal = item.IsPrincipal
                };

                EnderecosLista.Add(endereco);
            }

            return EnderecosLista;
        }

        /// <summary>
        /// WEB_SERVICE: Envia a chave do endereco para ser deletado do banco
        /// </summary>
        private void Deletar_WebService(int idEndereco)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    string url = http.GetUrl("Enderecos.svc/removerEndereco");

                    string input = JsonManager.PostSerialize("codEndereco", idEndereco, typeof(int));

                    // Reuses the current http instance rather than creating a new one as the load
                    // does.
                    http.CreateWebClientPOST();

                    http.proxy.UploadStringAsync(new Uri(url), "POST", input);
                    http.proxy.UploadStringCompleted += DeletarEndereco_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    DialogProgress(false);

                    DisplayAlert("Atenção", "Não foi possível EXCLUIR o endereço.", "Ok");
                }
            }
            else
            {
                // Unlike SetEnderecoPrincipal_WebService, being offline here shows an alert.
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        /// <summary>
        /// DeletarEndereco_UploadStringCompleted: Retorno após deletar o endereco
        /// </summary>
        private void DeletarEndereco_UploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            try
            {
                // The reply's "result" value is unboxed to bool. A missing or non-bool value
                // throws and is reported as a failed deletion.
                bool result = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");

                if (result)
                {
                    DisplayAlert("Atenção", "Endereço EXCLUIDO com sucesso.", "Ok");

                    // After a successful delete the whole list is fetched again, so the removed
                    // row disappears and the empty-state panel appears if it was the last address.
                    RecuperaEnderecos_Server();
                }
                else
                {
                    DisplayAlert("Atenção", "Não foi possível EXCLUIR o endereço.", "Ok");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Atenção", "Não foi possível EXCLUIR o endereço.", "Ok");
            }

            DialogProgress(false);
        }

        /// <summary>
        /// SetEnderecoPrincipal_WebService: Envia para o servidor o ID do endereco que deseja deixar como principal
        /// </summary>
        private void SetEnderecoPrincipal_WebService(int idEndereco)
        {
            // With no connection this method does nothing and shows no alert.
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                try
                {
                    string url = http.GetUrl("Enderecos.svc/setPrincipal");

                    string input = JsonManager.PostSerialize("codEndereco", idEndereco, typeof(int));

                    http.CreateWebClientPOST();

                    http.proxy.UploadStringAsync(new Uri(url), "POST", input);
                    http.proxy.UploadStringCompleted += SetEnderecoPrincipal_UploadStringCompleted;
                }
                catch (Exception ex)
                {
                    DialogProgress(false);

                    DisplayAlert("Atenção", "Não foi possível definir o endereço como principal.", "Ok");
                }
            }
        }

        /// <summary>
        /// SetEnderecoPrincipal_UploadStringCompleted: Retorno após definir o endereco como principal
        /// </summary>
        private void SetEnderecoPrincipal_UploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            try
            {
                bool result = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");

                if (result)
                {
                    DisplayAlert("Atenção", "Endereço definido como principal.", "Ok");

                    // Fetches the list again so the new principal flag shows up on the rows.
                    RecuperaEnderecos_Server();
                }
                else
                {
                    DisplayAlert("Atenção", "Não foi possível definir o endereço como principal.", "Ok");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Atenção", "Não foi possível definir o endereço como principal.", "Ok");
            }

            DialogProgress(false);
        }

        #endregion

        /// <summary>
        /// Toggles the overlay and the spinner together, so the two are never out of step.
        /// </summary>
        private void DialogProgress(bool status)
        {
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }

        /// <summary>
        /// Opens the registration page only when connected. Nothing on this page refreshes the list
        /// when the user navigates back.
        /// </summary>
        private async void AdicionarEndereco_ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                Page CadastroEndereco_Page = new CadastroEndereco_Page();
                await Navigation.PushAsync(CadastroEndereco_Page);
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }
    }
}
