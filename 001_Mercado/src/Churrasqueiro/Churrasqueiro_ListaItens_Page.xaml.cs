/*
 * Lets the user pick barbecue items with switches and then opens the summary page. The constructor
 * adds the stored beer type to the beer label, copies that label text into the static TipoCerveja
 * and, on UWP, moves every switch. Pressing the next button walks the grid layout on the main
 * thread. It fills the static lista with only the toggled items and only then pushes
 * Churrasqueiro_Resumo_Page, so both statics are shared state set here for that page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Churrasqueiro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Churrasqueiro_ListaItens_Page : ContentPage
    {
        /// <summary>
        /// Rebuilt from scratch on each next-button press; it holds only items whose switch was on,
        /// so IsCheck is always true in it.
        /// </summary>
        public static List<ItemChurrasco> lista;
        /// <summary>
        /// Holds the beer label's full text after the type suffix is appended, not the bare stored
        /// type.
        /// </summary>
        public static string TipoCerveja;

        public Churrasqueiro_ListaItens_Page()
        {
            InitializeComponent();
            SetDataConfigCerveja();
            LoadControlsSwitchFor_UWP();
        }

        private void SetDataConfigCerveja()
        {
            // Appends the stored type in parentheses after the existing label text, first
            // replacing each "{1} " in it with a single space.
            Cerveja_Label.Text = Cerveja_Label.Text + " (" + Mercado.StorageChurrasqueiro.Churrasco_TipoCerveja.Replace("{1} ", " ") + ")";
            TipoCerveja = Cerveja_Label.Text;
        }

        private void GetItensChurrasco()
        {
            new System.Threading.Thread(() =>
            {
                // Invocar
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Reading Children and Switch state must happen on the UI thread, which is why
                    // the whole walk is queued there instead of running on the background thread.
                    lista = new List<ItemChurrasco>();
                    foreach (var ViewItens in MainContainer_Grids.Children)
                    {
                        // Outer children that are not grids, are empty, or whose first child is
                        // not a grid are skipped as non-row sections.
                        if (ViewItens is Grid && (ViewItens as Grid).Children.Count > 0)
                        {
                            if ((ViewItens as Grid).Children[0] is Grid)
                            {
                                foreach (var item in (ViewItens as Grid).Children)
                                {
                                    if (item is Grid)
                                    {
                                        // Each row grid is expected to hold a grid with the name
                                        // Label at index 0 and a grid with the Switch at index 1.
                                        var nome = ((item as Grid).Children[0] as Grid).Children[0] as Label;
                                        var isCheck = ((item as Grid).Children[1] as Grid).Children[0] as Switch;

                                        // Rows whose controls are not a Label and a Switch are
                                        // left out without error, as are switches that are off.
                                        if (nome != null && isCheck != null && isCheck.IsToggled)
                                        {
                                            lista.Add(new ItemChurrasco() { Nome = nome.Text, IsCheck = isCheck.IsToggled });
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Segue pra minha lista só com a lista pronta: o resumo a lê ao aparecer.
                    Navigation.PushAsync(new Churrasqueiro_Resumo_Page());
                });

            })
            { IsBackground = true }.Start();
        }

        private void LoadControlsSwitchFor_UWP()
        {
            new System.Threading.Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // On every other platform the queued work does nothing.
                    if (Device.RuntimePlatform == "UWP")
                    {
                        foreach (var ViewItens in MainContainer_Grids.Children)
                        {
                            if (ViewItens is Grid && (ViewItens as Grid).Children.Count > 0)
                            {
                                if ((ViewItens as Grid).Children[0] is Grid)
                                {
                                    foreach (var item in (ViewItens as Grid).Children)
                                    {
                                        if (item is Grid)
                                        {
                                            var isCheck = ((item as Grid).Children[1] as Grid).Children[0] as Switch;

                                            if (isCheck != null)
                                            {
                                                // A negative right margin of 100 moves each switch
                                                // to the right, and only on UWP.
                                                isCheck.Margin = new Thickness(0, 0, -100, 0);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                });

            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// The summary is pushed by GetItensChurrasco once the list is built.
        /// </summary>
        void Proximo_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Processo de retrab na lista
            new System.Threading.Thread(GetItensChurrasco)
            { IsBackground = true }.Start();
        }
    }
}
