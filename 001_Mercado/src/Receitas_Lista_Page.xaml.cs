/*
 * Lists recipe summaries, either for one category or from a text search, fetching them from the
 * server in pages of 25 and adding each page as tappable rows in Receitas_MainLayout. Callers set
 * the static IsPesquisa and CategoriaReceita before creating the page. The constructor resets the
 * paging state, then either opens the search bar or requests the first category page. GET and POST
 * requests finish in callbacks that post to the main thread, build the rows and set isScrolled
 * again when a full page came back. Paginacao_Scrolled uses that flag to request the next page.
 * Tapping a row passes its id, name and photo URL to Receita_Page.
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
    public partial class Receitas_Lista_Page : ContentPage
    {
        /// <summary>
        /// Offset of the next page to request. It grows by qtdResult as each request is built, so
        /// after two requests it is 50.
        /// </summary>
        private int index;
        private readonly int qtdResult = 25;
        /// <summary>
        /// Gate for loading on scroll: when true, the next scroll that reaches the bottom loads a
        /// page. It is cleared when a load starts and set again only when a response holds at least
        /// qtdResult items.
        /// </summary>
        private bool isScrolled = true;

        /// <summary>
        /// Static inputs set before the page is created. IsPesquisa selects search mode and is
        /// reset to false by ManagerLoadPage. CategoriaReceita supplies the id and title for
        /// category mode.
        /// </summary>
        public static bool IsPesquisa;
        public static int IdReceitas;
        public static EntidadeCategoria CategoriaReceita;

        /// <summary>
        /// Hold the currently highlighted cell and its label, so the next tap can restore their
        /// normal look.
        /// </summary>
        private ViewCell Receita_viewCell;
        private Label NomeReceita; 
        /// <summary>
        /// Reused for category GETs, but replaced with a new BaseServer before each search POST.
        /// </summary>
        private BaseServer http = new BaseServer();

        public Receitas_Lista_Page()
        {
            // The order matters: Awake clears the state, SetStartValues reads IsPesquisa to choose
            // the title, and ManagerLoadPage uses IsPesquisa and then clears it.
            InitializeComponent();

            Awake();
            SetStartValues();
            ManagerLoadPage();
        }

        private void Awake()
        {
            IdReceitas = 0;
            index = 0;
            isScrolled = true;
            Receitas_MainLayout.Children.Clear();
        }

        private void SetStartValues()
        {
            Pesquisa_SearchBar.Text = string.Empty;
            // In category mode CategoriaReceita must already be set, because its name becomes the
            // title.
            Title = IsPesquisa ? "Pesquisar" : CategoriaReceita.NomeCategoria;
        }

        private void ManagerLoadPage()
        {
            if (IsPesquisa)
            {
                Title = "Pesquisar";
                // IsPesquisa is true here, so the search grid is shown. Results are requested only
                // when the user submits the bar.
                Pesquisa_Grid.IsVisible = IsPesquisa;
                Pesquisa_SearchBar.Focus();
            }
            else
            {
                Recupera_ReceitasResumida();
            }

            // Resets the static flag, so the next page created defaults to category mode unless
            // the caller sets the flag again.
            IsPesquisa = false;
        }

        public void Recupera_ReceitasResumida()
        {
            //verifica se possui conexão com a internet
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                try
                {
                    // Builds the paged query. For example, category 7 on the first call gives
                    // idCategoria=7&index=0&quantidadeRetorno=25.
                    string uri = http.GetUrl(string.Format("Receitas.svc/getReceitas?idCategoria={0}&index={1}&quantidadeRetorno={2}",
                        CategoriaReceita.Id, index, qtdResult));
                    // index moves forward before the response arrives, so the next request asks
                    // for the following page.
                    index += qtdResult;
                    http.CreateWebClientGET();
                    http.proxy.DownloadStringAsync(new Uri(uri));
                    http.proxy.DownloadStringCompleted += Recupera_ReceitasResumida_DownloadStringCompleted;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível recuperar as RECEITAS.", "Ok");
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void Recupera_ReceitasResumida_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The work starts on a new thread but is posted straight back to the main thread,
            // where the layout and alerts are touched.
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The list is read from the "result" member of the response JSON. A null
                        // list changes nothing on the page except hiding the progress.
                        List<EntidadeReceitaResumida> listaReceita = JsonManager.DeserializeObject<List<EntidadeReceitaResumida>>(e.Result, "result") as List<EntidadeReceitaResumida>;
                        if (listaReceita != null)
                        {
                            if (listaReceita.Count > 0)
                            {
                                SetObjectGrid_Receita(listaReceita);
                                // A full page of 25 means there may be more, so scrolling may
                                // fetch the next one.
                                if (listaReceita.Count >= qtdResult)
                                {
                                    isScrolled = true;
                                }
                            }
                            else
                            {
                                // An empty response with no rows yet means the category has no
                                // recipes, so the user is told and the page is closed. An empty
                                // later page just ends paging, because isScrolled stays false.
                                if (Receitas_MainLayout.Children.Count == 0)
                                {
                                    DisplayAlert(StorageEmpresa.NomeLoja, "Este grupo ainda está sem receitas", "OK");
                                    Navigation.PopAsync();
                                }                                
                            }
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível recuperar as RECEITAS.", "Ok");
                    }

                    // Runs after both success and failure, so the progress overlay is always
                    // hidden here.
                    DialogProgress(false);
                });
            }).Start();
        }

        private void Pesquisa_RecuperarReceitas(string pesquisa)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                DialogProgress(true);

                try
                {
                    string uri = http.GetUrl(string.Format("Receitas.svc/getPesquisa"));
                    // The search term, offset and page size travel in the POST body, not in the
                    // URL.
                    var objeto = new DCPesquisaReceita()
                    {
                        PalavraPesquisar = pesquisa,
                        Index = index,
                        QuantidadeRetorno = qtdResult
                    };

                    // The request object is serialized under the name dcPesquisa.
                    var dados = JsonManager.PostSerialize("dcPesquisa", objeto, typeof(DCPesquisaReceita));
                    index += qtdResult;
                    http = new BaseServer();
                    http.CreateWebClientPOST();
                    http.proxy.UploadStringAsync(new Uri(uri), "POST", dados);
                    http.proxy.UploadStringCompleted += Pesquisa_RecuperarReceitas_UploadStringCompleted;
                }
                catch (Exception)
                {
                    DialogProgress(false);
                    DisplayAlert("Atenção", "Não foi possível realizar a PESQUISA.", "Ok");
                }
            }
            else
            {
                DialogProgress(false);
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void Pesquisa_RecuperarReceitas_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Title = "Pesquisa";
                        List<EntidadeReceitaResumida> listaReceita = JsonManager.DeserializeObject<List<EntidadeReceitaResumida>>(e.Result, "result") as List<EntidadeReceitaResumida>;
                        if (listaReceita != null)
                        {
                            if (listaReceita.Count > 0)
                            {
                                SetObjectGrid_Receita(listaReceita);
                                // Same rule as the category listing: a full page of 25 lets
                                // the next search page load.
                                if (listaReceita.Count >= qtdResult)
                                {
                                    isScrolled = true;
                                }
                            }
                        }
                        else
                        {
                            // Only a null list brings this alert. An empty list adds no rows and
                            // leaves isScrolled false.
                            DisplayAlert("Atenção", "Sem resultado para a PESQUISA.", "Ok");
                        }
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Atenção", "Não foi possível realizar a PESQUISA.", "Ok");
                    }

                    DialogProgress(false);
                });
            }).Start();
        }

        private void SetObjectGrid_Receita(List<EntidadeReceitaResumida> lista)
        {
            foreach (var item in lista)
            {
                // Each row keeps the recipe id in ClassId so the tap handler can read it back.
                var stackLayout = new StackLayout()
                {
                    ClassId = item.Id.ToString(),
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.White,
                    HeightRequest = 75
                };
                // Each row gets its own recognizer, and the handler receives the row as sender.
                stackLayout.GestureRecognizers.Add(AddEventToItemStackLayout());

                // With CachingEnabled false, each photo is downloaded again every time a row is
                // built.
                var image = new Image()
                {
                    Source = new UriImageSource()
                    {
                        CachingEnabled = false,
                        Uri = new Uri(item.UrlFoto),
                    }
                };

                var label = new Label()
                {
                    Text = item.NomeReceita,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 14,
                    TextColor = Color.Black,
                };

                stackLayout.Children.Add(image);
                stackLayout.Children.Add(label);
                // The hidden third child keeps the photo URL. LoadPageReceitas reads the children
                // by position (1 is the name label, 2 is the URL label), so this order must stay.
                stackLayout.Children.Add(new Label { IsVisible = false, Text = item.UrlFoto });

                Receitas_MainLayout.Children.Add(stackLayout);
            }
        }

        private TapGestureRecognizer AddEventToItemStackLayout()
        {
            var eventStackLayout = new TapGestureRecognizer();
            eventStackLayout.Tapped += (sender, e) =>
            {
                var item = (StackLayout)sender;
                if (item != null)
                {
                    //verifica se possui conexão com a internet
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        LoadPageReceitas(item);
                    }
                    else
                    {
                        DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
                    }
                }
            };

            return eventStackLayout;
        }

        private async void LoadPageReceitas(StackLayout item)
        {
            try
            {
                //passa os dados da receita pela página
                Receita_Page.Receita = new EntidadeReceitaResumida()
                {
                    Id = int.Parse(item.ClassId),
                    NomeReceita = ((Label)item.Children[1]).Text,
                    UrlFoto = ((Label)item.Children[2]).Text
                };

                await Navigation.PushAsync(new Receita_Page());
            }
            catch (Exception)
            {
                // A ClassId that is not a number, or a row whose children are laid out
                // differently, ends up here.
                await DisplayAlert("Atenção", "Falha ao recuperar os dados da receita", "Ok");
            }
        }

        private void PesquisarButton_ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Toggling clears the search term but leaves the listed rows and index as they are.
            Pesquisa_SearchBar.Text = string.Empty;
            Pesquisa_Grid.IsVisible = !Pesquisa_Grid.IsVisible;
            if (Pesquisa_Grid.IsVisible)
            {
                Pesquisa_SearchBar.Focus();
            }
            else
            {
                Pesquisa_SearchBar.Unfocus();
            }
        }

        private void Pesquisa_SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Blank input gets one alert. Otherwise the trimmed term needs at least 3 characters,
            // so "  ab " is rejected.
            if (Pesquisa_SearchBar.Text.Trim() != string.Empty)
            {
                if (Pesquisa_SearchBar.Text.Trim().Length >= 3)
                {
                    // A new search restarts paging at offset 0 and clears the previous rows before
                    // the first request.
                    index = 0;
                    isScrolled = true;
                    Receitas_MainLayout.Children.Clear();
                    Pesquisa_RecuperarReceitas(Pesquisa_SearchBar.Text.Trim());
                }
                else
                {
                    DisplayAlert("Atenção", "Palavra muito pequena \nPor favor digite algo a mais...", "Ok");
                }

            }
            else
            {
                DisplayAlert("Atenção", "Campo em branco.", "Ok");
            }
        }

        private void DialogProgress(bool status)
        {
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }

        private void Paginacao_Scrolled(object sender, ScrolledEventArgs e)
        {
            //verifica a rolagem da scrollView
            var scroll = sender as ScrollView;
            // The threshold sits slightly above the very bottom. With a content height of 2000 and
            // a viewport of 600, bottomOffset = 2000 - 2 - 600 = 1398, so a ScrollY of 1398 or
            // more loads the next page.
            double bottomOffset = (scroll.ContentSize.Height - scroll.ContentSize.Height / 1000) - scroll.Height;
            if (isScrolled && bottomOffset <= e.ScrollY)
            {
                // isScrolled is cleared before the load is posted, so the Scrolled events that
                // arrive until it runs do not start several loads for the same page.
                isScrolled = false;
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            // The visibility of the search grid picks the source: the current
                            // search term when it is shown, otherwise the category.
                            if (Pesquisa_Grid.IsVisible)
                            {
                                Pesquisa_RecuperarReceitas(Pesquisa_SearchBar.Text.Trim());
                            }
                            else
                            {
                                Recupera_ReceitasResumida();
                            }
                        }
                        else
                        {
                            DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
                        }

                    });
                }).Start();
            }
        }

        private void Receita_ViewCell_Tapped(object sender, EventArgs e)
        {
            // Before the new cell is highlighted, the previously selected one goes back to a white
            // background and gray, non-bold text. On the first tap there is none to restore.
            if (Receita_viewCell != null)
            {
                Receita_viewCell.View.BackgroundColor = Color.White;
                NomeReceita.FontAttributes = FontAttributes.None;
                NomeReceita.TextColor = Color.Gray;
            }

            Receita_viewCell = (ViewCell)sender;
            Receita_viewCell.View.BackgroundColor = Stylesheet.DefaultBackgroundColor;
            // The cell's view must contain an element named NomeReceita_Label for the highlight to
            // apply.
            NomeReceita = Receita_viewCell.FindByName<Label>("NomeReceita_Label");
            NomeReceita.FontAttributes = FontAttributes.Bold;
            NomeReceita.TextColor = Color.White;
        }
    }
}
