/*
 * Shows a tabbed recipe home screen. The constructor fetches recipe categories from the
 * Receitas.svc web service, and OnAppearing fetches the user's favourite recipes once per page
 * instance; both go through the BaseServer held in http. Each request takes the same path: check
 * connectivity, show the progress overlay, start an asynchronous WebClient call, and then, in the
 * completion handler, switch to the UI thread, bind the deserialized list to its ListView and hide
 * the overlay. Tapping a category, a favourite or the search button passes data to the next page
 * through that page's static members and then pushes it. SalvarReceita posts a fixed sample recipe
 * built by GetDCReceita and shows the integer the service returns.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Receitas_Home_Page : TabbedPage
    {
        /// <summary>
        /// Holds the last cell passed to Categirias_ViewCell_Tapped.
        /// </summary>
        ViewCell Categirias_viewCell;
        /// <summary>
        /// Static, so it is shared by every instance of this page. The constructor sets it to true,
        /// and OnAppearing clears it once the favourites request has started.
        /// </summary>
        static public bool IsLoadingFavorito = true;
        /// <summary>
        /// Last favourites list deserialized from the server, also static. It stays null until a
        /// response parses.
        /// </summary>
        static public List<EntidadeFavorito> ReceitasFavoritas = null;
        /// <summary>
        /// Shared by both GET requests. SalvarReceita replaces it with a fresh instance before
        /// posting.
        /// </summary>
        BaseServer http = new BaseServer();

        public Receitas_Home_Page()
        {
            InitializeComponent();

            // Re-arming the static flag here makes each new home page load favourites again on its
            // first appearance.
            IsLoadingFavorito = true;
            SetLayout();
            // Categories are requested once per construction, not on every appearance.
            Recupera_CategoriasReceitas();
        }

        #region RECURSOS_UTILIZADOS
        protected override void OnAppearing()
        {
            if (IsLoadingFavorito)
            {
                // With no user id, the flag stays true, so the favourites request is tried again
                // on the next appearance.
                if (StorageUsuario.UserID != "")
                {
                    Recupera_ReceitasFavoritas();
                    IsLoadingFavorito = false;
                }
            }
            // Clears the category that Categorias_ListView_ItemTapped hands to
            // Receitas_Lista_Page, so no earlier choice is still set when this page shows again.
            Receitas_Lista_Page.CategoriaReceita = null;
            base.OnAppearing();
        }

        private void SetLayout(){
            // Only on UWP are both lists shifted 12 units to the left through a negative margin.
            if (Device.RuntimePlatform == "UWP")
            {
                Categorias_ListView.Margin = new Thickness(-12, 0, 0, 0);
                FavoritosReceitas_ListView.Margin = new Thickness(-12, 0, 0, 0);
            }
        }

        /// <summary>
        /// Builds a fixed recipe in category 6, with three item groups whose ItemCategoriaId values
        /// are 1003, 1002 and 4. The image bytes come from the file teste.jpg, read synchronously,
        /// so a missing file throws here.
        /// </summary>
        private DCReceita GetDCReceita(){
            var dc = new DCReceita
            {
                DcCategoria = new DCCategoria
                {
                    Id = 6
                },
                NomeReceita = "Massa de torta de beterraba",
                PorcaoUN = "19",
                TempoPreparo = "45",
                ImagemReceitaArray = System.IO.File.ReadAllBytes("teste.jpg"),
                ItemReceita = new List<DCItemReceita>()
            };
            dc.ItemReceita.Add(new DCItemReceita{
                ItemCategoriaId = 1003,
                Itens = new List<string>
                {
                    "4 ovos",
                    "1 xícara de óleo",
                    "2 xícaras de leite",
                    "50 g de queijo ralado",
                    "1 colher de sopa de maionese",
                    "1 colher de fermento",
                    "2 xícaras de farinha de trigo",
                    "1 colher de sobremesa de orégano",
                    "1 pitada de sal"
                }
            });
            dc.ItemReceita.Add(new DCItemReceita{
                ItemCategoriaId = 1002,
                Itens = new List<string>
                {
                    "A gosto",
                    "Obs: Pode ser carne moída (temperada) com ovos cozido, frango desfiado (temperado) com milho e batata palha, sardinha, carne seca com cebola"
                }
            });
            dc.ItemReceita.Add(new DCItemReceita{
                ItemCategoriaId = 4,
                Itens = new List<string>
                {
                    "Bata os ovos inteiros acrescente aos pouco (sem parar de bater) o oléo, o queijo ralado, a maionese o orégano, o sal. Vai intercalando a farinha de trigo com o leite.",
                    "Bata bem e por último acrescente o fermento."
                }
            });

            return dc;
        }

        private void SalvarReceita(){
            // When offline, the overlay is hidden and an alert is shown, and no request is made.
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    string url = http.GetUrl("Receitas.svc/salvaReceita");
                    // The recipe is serialized under the parameter name dcReceita, and the URL is
                    // taken from the BaseServer that is current before the replacement on the next
                    // line.
                    string Json = JsonManager.PostSerialize("dcReceita", GetDCReceita(), typeof(DCReceita));
                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    // The call returns at once. The overlay stays visible until
                    // SalvarReceita_UploadStringCompleted hides it.
                    http.proxy.UploadStringAsync(new Uri(url), "POST", Json);
                    http.proxy.UploadStringCompleted += SalvarReceita_UploadStringCompleted;
                }
                catch (Exception)
                {
                    // Reached only if building or starting the request throws synchronously.
                    // Network failures show up later, in the completion handler.
                    DialogProgress(false);
                    DisplayAlert("Atenção1", "Não foi possível SALVAR A RECEITA.", "Ok");
                }
            }
            else{
                DialogProgress(false);
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        void SalvarReceita_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new System.Threading.Thread(delegate ()
            {
                // The handler body runs through BeginInvokeOnMainThread because it shows alerts
                // and changes the overlay, which are UI elements.
                Device.BeginInvokeOnMainThread(delegate
                {
                    try
                    {
                        if(e != null){
                            // Reading e.Result throws when the upload failed or was cancelled, so
                            // a failed upload lands in the catch below, not in a wrong value.
                            var Result = (int)JsonManager.DeserializeObject<int>(e.Result, "result");
                            DisplayAlert("Resultado", Result.ToString(), "Ok");
                        }else{
                            DisplayAlert("Atenção2", "Não foi possível SALVAR A RECEITA.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção3", "Não foi possível SALVAR A RECEITA.", "Ok");
                    }
                    // Runs after both the success and failure branches, so the overlay opened by
                    // SalvarReceita is always closed.
                    DialogProgress(false);
                    return;
                });
                return;
            }).Start();
        }

        private void AtualizarReceita(){
            
        }
        /// <summary>
        /// Same handling as SalvarReceita_UploadStringCompleted: it shows the integer result, or an
        /// alert on null or failure, then hides the overlay.
        /// </summary>
        void AtualizarReceita_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new System.Threading.Thread(delegate ()
            {
                Device.BeginInvokeOnMainThread(delegate
                {
                    try
                    {
                        if (e != null)
                        {
                            var Result = (int)JsonManager.DeserializeObject<int>(e.Result, "result");
                            DisplayAlert("Resultado", Result.ToString(), "Ok");
                        }
                        else
                        {
                            DisplayAlert("Atenção2", "Não foi possível SALVAR A RECEITA.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção3", "Não foi possível SALVAR A RECEITA.", "Ok");
                    }
                    DialogProgress(false);
                    return;
                });
                return;
            }).Start();
        }

        #endregion

        #region WEBSERVICE

        public void Recupera_CategoriasReceitas()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    string url = http.GetUrl("Receitas.svc/getCategorias");
                    // The completion handler is attached to the same proxy object that the
                    // download was started on.
                    http.CreateWebClientGET();
                    http.proxy.DownloadStringAsync(new Uri(url));
                    http.proxy.DownloadStringCompleted += Recupera_CategoriasReceitas_DownloadStringCompleted;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível recuperar as CATEGORIAS.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        void Recupera_CategoriasReceitas_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new System.Threading.Thread(delegate ()
            {
                Device.BeginInvokeOnMainThread(delegate
                {
                    try
                    {
                        // Any failure in the download or in deserialization, including the
                        // exception e.Result raises after a network error, is caught below. A
                        // result that is not a category list comes back as null from the as-cast,
                        // and the list is then left unchanged.
                        var result = JsonManager.DeserializeObject<List<EntidadeCategoria>>(e.Result, "result") as List<EntidadeCategoria>;
                        if (result != null)
                        {
                            // Clears the old binding before the new list is assigned.
                            Categorias_ListView.ItemsSource = null;
                            Categorias_ListView.ItemsSource = result;
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar as CATEGORIAS do servidor.", "Ok");
                    }
                    // Hidden whether the load succeeded or failed, which pairs with
                    // DialogProgress(true) in Recupera_CategoriasReceitas.
                    DialogProgress(false);
                    return;
                });
                return;
            }).Start();
        }

        /// <summary>
        /// Unlike the category request, this one does nothing when offline and shows no alert.
        /// </summary>
        public void Recupera_ReceitasFavoritas()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);
                try
                {
                    // The user id is appended as the idCliente query value, so it must not be
                    // empty. OnAppearing checks this before calling.
                    string url = http.GetUrl("Receitas.svc/getReceitasFavoritas?idCliente=" + StorageUsuario.UserID);
                    http.CreateWebClientGET();
                    http.proxy.DownloadStringAsync(new Uri(url));
                    http.proxy.DownloadStringCompleted += Recupera_ReceitasFavoritas_DownloadStringCompleted;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível recuperar os FAVORITOS.", "Ok");
                }
            }
        }

        void Recupera_ReceitasFavoritas_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            new System.Threading.Thread(delegate ()
            {
                Device.BeginInvokeOnMainThread(delegate
                {
                    try
                    {
                        // Stores the response in the static ReceitasFavoritas before binding. If
                        // deserialization fails, the old value is kept; if the cast fails, it
                        // becomes null.
                        ReceitasFavoritas = JsonManager.DeserializeObject<List<EntidadeFavorito>>(e.Result, "result") as List<EntidadeFavorito>;
                        if (ReceitasFavoritas != null)
                        {
                            FavoritosReceitas_ListView.ItemsSource = null;
                            FavoritosReceitas_ListView.ItemsSource = ReceitasFavoritas;
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar os FAVORITOS do servidor.", "Ok");
                    }
                    DialogProgress(false);
                    return;
                });
                return;
            }).Start();
        }

        #endregion

        #region CONTROLES

        private async void PesquisarButton_ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Marks the list page as opened for a search. The page reads this static member
                // when it is created.
                Receitas_Lista_Page.IsPesquisa = true;
                await Navigation.PushAsync(new Receitas_Lista_Page());
            }
            else{
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private async void Categorias_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // A tap on an item that is not an EntidadeCategoria stores null here, and the list
                // page is still pushed.
                Receitas_Lista_Page.CategoriaReceita = e.Item as EntidadeCategoria;
                await Navigation.PushAsync(new Receitas_Lista_Page(), true);
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private async void FavoritosReceitas_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var itemSelect = e.Item as EntidadeFavorito;
                if (itemSelect != null)
                {
                    // Maps the favourite into the summary object Receita_Page reads, using
                    // IdFavorito as the recipe Id and marking it as a favourite. For example, a
                    // favourite with IdFavorito 42 opens recipe 42.
                    Receita_Page.Receita = new EntidadeReceitaResumida { Id = itemSelect.IdFavorito, NomeReceita = itemSelect.NomeReceita, UrlFoto = itemSelect.UrlFoto, IsFavorito = true };
                    await Navigation.PushAsync(new Receita_Page());
                }
                else
                {
                    await DisplayAlert("Atenção", "Não foi possível carregar a RECEITA FAVORITA.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        #endregion

        #region PROCEDIMENTOS

        /// <summary>
        /// Shows or hides the overlay and the spinner together. Every request turns them on, and
        /// its completion handler or catch block turns them off.
        /// </summary>
        private void DialogProgress(bool status)
        {
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }

        #endregion

        /// <summary>
        /// Remembers the tapped cell and paints its view's background white.
        /// </summary>
        void Categirias_ViewCell_Tapped(object sender, EventArgs e)
        {
            Categirias_viewCell = (ViewCell)sender;
            Categirias_viewCell.View.BackgroundColor = Color.White;
        }
    }
}
