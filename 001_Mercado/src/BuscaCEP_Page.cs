/*
 * Lets the user find a postal code (CEP) by picking a state and city and typing a street, or by
 * picking a city that has its own CEP. The constructor clears the street field and asynchronously
 * downloads the company's delivery cities. When that download completes, the state picker is
 * filled; each state selection then refills the city picker from the shared cidadesEstadoEntrega
 * list. A search, started by the button or by completing the street entry, sends state, city and
 * street to a lookup URL. A single result or a tapped list item stores the hyphen-free CEP in
 * StorageUsuario.CEP, sets the static isCepBuscado flag and pops the page.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuscaCEP_Page : ContentPage
    {
        /// <summary>
        /// Static, so it outlives this page instance. Both paths that store a CEP set it to true,
        /// and nothing here resets it.
        /// </summary>
        public static bool isCepBuscado;

        /// <summary>
        /// Stays null until the delivery-cities download is parsed. Both picker handlers check it
        /// before using it.
        /// </summary>
        private List<EntidadeCidadeEstado> cidadesEstadoEntrega;
        /// <summary>
        /// Shared by every street search on this page. Http_DownloadStringCompleted is attached to
        /// it in StarWebServiceCep and detached in CallBack.
        /// </summary>
        WebClient http = new WebClient();
        BaseServer httpServer = new BaseServer();
        /// <summary>
        /// Stays false until Cidade_Picker_SelectedIndexChanged has run once.
        /// </summary>
        bool IsPrimeiraSelecionamento = false;

        public BuscaCEP_Page()
        {
            InitializeComponent ();

            // Starts the delivery-cities download while the page is being built, so the pickers
            // fill in as soon as the reply arrives.
            SetDataEmptyControls();
        }

        protected override void OnAppearing()
        {
            Logradouro_Entry.Focus();

            base.OnAppearing();
        }

        private void SetDataEmptyControls()
        {
            Logradouro_Entry.Text = string.Empty;

            RecuperaCidadesEstadoEntrega();

            Logradouro_Entry.Focus();
        }

        public void RecuperaCidadesEstadoEntrega()
        {
            // When offline, only an alert is shown; the progress dialog never opens, and the
            // pickers stay empty.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                try
                {
                    // With IdEmpresa 7, for example, the relative path passed to GetUrl is
                    // "Empresa.svc/getCidadesEstadoEntrega?codEmpresa=7".
                    string url = httpServer.GetUrl(String.Concat("Empresa.svc/getCidadesEstadoEntrega", "?codEmpresa=", StorageEmpresa.IdEmpresa.ToString()));

                    httpServer.CreateWebClientGET();

                    httpServer.proxy.DownloadStringAsync(new Uri(url));
                    httpServer.proxy.DownloadStringCompleted += RecuperaCidadesEstadoEntrega_DownloadStringCompleted;
                }
                catch (Exception)
                {
                    // Only exceptions thrown while starting the request land here. Failures of the
                    // download itself arrive later in the completion handler.
                    DialogProgress(false);

                    DisplayAlert("Atenção", "Não foi possível recuperar as cidades que faz entrega.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void RecuperaCidadesEstadoEntrega_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The new thread does nothing but post the work back to the main thread, so every
            // picker and dialog change runs on the UI thread.
            new System.Threading.Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // e.Result throws if the download failed or was cancelled; the catch below
                        // then shows the same alert as a null list.
                        cidadesEstadoEntrega = JsonManager.DeserializeObject<List<EntidadeCidadeEstado>>(e.Result, "result") as List<EntidadeCidadeEstado>;

                        if (cidadesEstadoEntrega != null)
                        {
                            foreach (EntidadeCidadeEstado item in cidadesEstadoEntrega)
                            {
                                // Keeps each state once. For example, two SP cities and one RJ
                                // city yield the items SP and RJ.
                                if (!Estado_Picker.Items.Contains(item.Estado))
                                    Estado_Picker.Items.Add(item.Estado);
                            }

                            // Setting index 0 raises Estado_Picker_SelectedIndexChanged, and that
                            // handler fills the city picker for the first state.
                            if (Estado_Picker.Items.Count > 0)
                                Estado_Picker.SelectedIndex = 0;
                        }
                        else
                        {
                            DisplayAlert("Atenção", "Não foi possível recuperar as cidades que faz entrega.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar as cidades que faz entrega.", "Ok");
                    }

                    // Runs after success and failure alike, so the progress dialog closes in both
                    // cases.
                    DialogProgress(false);
                });
            }).Start();
        }

        /// <summary>
        /// Needs a selected state and city plus non-null street text. All three values are trimmed
        /// before being formatted into the template.
        /// </summary>
        private Uri GetUrlBuscaCep()
            => new Uri(string.Format(Endereco.url_BuscaCEPporLogradouro, Estado_Picker.SelectedItem.ToString().Trim(), Cidade_Picker.SelectedItem.ToString().Trim(), Logradouro_Entry.Text.Trim()));

        void StarWebServiceCep()
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    http.DownloadStringAsync(GetUrlBuscaCep());
                    // Removing the handler before adding it keeps at most one subscription,
                    // however many searches are run.
                    http.DownloadStringCompleted -= Http_DownloadStringCompleted;
                    http.DownloadStringCompleted += Http_DownloadStringCompleted;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        void Http_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // Bad JSON or a failed download throws here. Either case falls to the catch, which
                // blames special characters in the street name.
                List<Endereco> enderecos = Endereco.GetListEnderecoFromJsonString(e.Result);

                if (enderecos != null)
                {
                    // Zero results re-focuses the street field, one result is accepted at once,
                    // and several results show the list so the user can tap one.
                    switch (enderecos.Count)
                    {
                        case 0:
                            DisplayAlert("Atenção", "Nem um endereço encontrado", "Ok");
                            Logradouro_Entry.Focus();
                            break;
                        case 1:
                            CallBack(enderecos[0]);
                            break;
                        default:
                            ListaEnderecos_ListView.IsVisible = true;
                            Enderecos_ListView.ItemsSource = enderecos;
                            break;
                    }
                }
                else
                {
                    // A null list is reported with the raw server response as the message.
                    DisplayAlert("Atenção!", "Mensagem de erro: " + e.Result, "Ok");
                }
            }
            catch (Exception)
            {
                DisplayAlert("Atenção", "Coloque somente a rua sem numero, visgula ou qualquer caracter especial.", "Ok");
            }
        }

        private bool IsValidateControlsEmpty()
        {
            bool isValid = true;

            // Depends on Text being non-null; SetDataEmptyControls sets it to an empty string at
            // construction.
            if (Logradouro_Entry.Text.Trim() == string.Empty)
            {
                isValid = false;

                DisplayAlert("Atenção", "Campo RUA em branco.", "Ok");

                Logradouro_Entry.Focus();
            }

            return isValid;
        }

        private void Buscar_Button_Clicked(object sender, EventArgs e)
        {
            if (IsValidateControlsEmpty())
            {
                try
                {
                    StarWebServiceCep();
                }
                catch (Exception)
                {
                    DisplayAlert("Atenção", "Coloque somente a RUA sem numero, virgula ou qualquer caracter especial.", "Entendi");
                }
            }
        }

        private void Enderecos_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // An item that is not an Endereco gives null and leads to the alert below.
            Endereco endereco = e.Item as Endereco;

            if (endereco != null)
            {
                CallBack(endereco);
            }
            else
            {
                DisplayAlert("Atenção", "Nao foi possível recuperar o endereço selecionado", "Entendi");
            }
        }

        private void CallBack(Endereco endereco)
        {
            // Detached so that a later completion on the shared WebClient cannot call CallBack
            // again after the page is closed.
            http.DownloadStringCompleted -= Http_DownloadStringCompleted;

            isCepBuscado = true;

            // Stores the code without its hyphen, so "01310-100" is saved as "01310100".
            StorageUsuario.CEP = endereco.Cep.Replace("-", "");
   
            Navigation.PopAsync();
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            ((sender as ViewCell).View).BackgroundColor = Stylesheet.DefaultBackgroundColor;
        }

        private void Logradouro_Entry_Completed(object sender, EventArgs e)
        {
            // Sends the keyboard's completion through the same validation and search as the
            // button.
            Buscar_Button_Clicked(Buscar_Button, null);
        }

        private void Estado_Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cidadesEstadoEntrega != null)
            {
                // Refilled from scratch for each state. Only entries whose Estado equals the
                // selected state are added, in list order, and duplicates are not filtered.
                Cidade_Picker.Items.Clear();

                foreach (EntidadeCidadeEstado item in cidadesEstadoEntrega)
                {
                    if (Estado_Picker.SelectedItem.ToString() == item.Estado)
                        Cidade_Picker.Items.Add(item.Cidade);
                }

                // Raises Cidade_Picker_SelectedIndexChanged. The first such call, triggered by
                // this automatic fill, only sets IsPrimeiraSelecionamento.
                if (Cidade_Picker.Items.Count > 0)
                    Cidade_Picker.SelectedIndex = 0;
            }

        }

        /// <summary>
        /// Used only around the delivery-cities download; street searches do not toggle it.
        /// </summary>
        private void DialogProgress(bool status)
        {
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }

        /// <summary>
        /// The first change, from the picker being filled, is skipped. Each later pick of a city
        /// whose entry has a Cep of 8 digits (hyphen or not) saves that code and closes the page without a street
        /// search.
        /// </summary>
        private void Cidade_Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsPrimeiraSelecionamento &&
                cidadesEstadoEntrega != null && 
                Cidade_Picker.SelectedIndex >= 0 && 
                Cidade_Picker.Items != null)
            {
                string cidade = Cidade_Picker.SelectedItem.ToString();

                // Matching is case-insensitive through ToUpper on both sides, and the first entry
                // with that city name wins.
                var cidadeEstado = cidadesEstadoEntrega.FirstOrDefault(c => c.Cidade.ToUpper() == cidade.ToUpper());

                // For example, "01310-100" becomes 8 characters and qualifies. A shorter or
                // missing Cep leaves the page open for a street search.
                if (cidadeEstado.Cep != null && cidadeEstado.Cep.Replace("-", "").Length == 8)
                {
                    isCepBuscado = true;

                    StorageUsuario.CEP = cidadeEstado.Cep.Replace("-", "");

                    Navigation.PopAsync();
                }
            }

            // Set at the end of every call, so only the very first change is skipped.
            IsPrimeiraSelecionamento = true;
        }
    }
}
