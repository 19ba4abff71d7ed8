/*
 * Backs a settings page where the user sets how many men and women drink, how many men, women and
 * children are vegetarian, and two saved choices: how much friends eat and how long the barbecue
 * lasts. Setup, queued onto the main thread, zeroes the public static counts and sizes the sliders
 * from the head counts H, M and C of Churrasqueiro_Home_Page. Each slider's ValueChanged handler
 * rounds its value, shows it in a label and writes it to a static count or to
 * Mercado.StorageChurrasqueiro. The plus and minus buttons only move a slider by one, so every
 * change passes through those handlers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace Churrasqueiro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Churrasqueiro_Ajustes_Page : ContentPage
    {
        /// <summary>
        /// Public and static, so the counts outlive the page instance and are readable through the
        /// class name; each is overwritten by its slider's ValueChanged handler and zeroed again
        /// whenever a new page is built.
        /// </summary>
        public static int HomensBebe = 0;
        public static int MulheresBebe = 0;
        public static int HomensVegeratiano = 0;
        public static int MulheresVegetarianas = 0;
        public static int CriancasVegetarianas = 0;

        public Churrasqueiro_Ajustes_Page()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates the named sliders, labels and grids
            // from the XAML.
            StartValues();
        }

        void StartValues()
        {
            // The UI work is posted to the main thread from a short-lived worker thread, so it
            // runs after this method returns; PrimeiraEntradaThisPage below is started without
            // waiting for it.
            new System.Threading.Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A new plan starts from zero: a slider set to the value it already holds
                    // raises no ValueChanged, so the counts are cleared here.
                    HomensBebe = MulheresBebe = HomensVegeratiano = MulheresVegetarianas = CriancasVegetarianas = 0;

                    if(Churrasqueiro_Home_Page.H > 0)
                    {
                        //Qtds de Bebidas
                        QtdHomens_Bebem_Slider.Maximum = Churrasqueiro_Home_Page.H;
                        // Maximum is raised first because a Slider clamps Value to its range; with
                        // H = 5 and a previous Maximum of 1, Value would be left at 1.
                        QtdHomens_Bebem_Slider.Value = Churrasqueiro_Home_Page.H;
                        // Assigned directly as well, since ValueChanged fires only when Value
                        // actually changes; every man starts counted as a drinker.
                        HomensBebe = Churrasqueiro_Home_Page.H;

                        //Qtds de Vegetarianos
                        QtdHomens_Vegetarianos_Slider.Maximum = Churrasqueiro_Home_Page.H;
                        // Nobody starts as vegetarian, matching the count zeroed above.
                        QtdHomens_Vegetarianos_Slider.Value = 0;
                    }
                    else
                    {
                        // With no men, the controls are hidden.
                        HomensBebe_Control_Grid.IsVisible = false;
                        HomensVegetarianos_ControlGrid.IsVisible = false;
                    }
                    
                    if(Churrasqueiro_Home_Page.M > 0)
                    {
                        //Qtds de Bebidas
                        QtdMulheres_Bebem_Slider.Maximum = Churrasqueiro_Home_Page.M;
                        // Same order as for men: Maximum before Value, then the count set
                        // directly.
                        QtdMulheres_Bebem_Slider.Value = Churrasqueiro_Home_Page.M;
                        MulheresBebe = Churrasqueiro_Home_Page.M;

                        QtdMulheres_Vegetarianas_Slider.Maximum = Churrasqueiro_Home_Page.M;
                        QtdMulheres_Vegetarianas_Slider.Value = 0;
                    }
                    else
                    {
                        // With no women, both of their rows are hidden.
                        MulheresBebe_Control_Grid.IsVisible = false;
                        MulheresVegetarianos_ControlGrid.IsVisible = false;
                    }

                    if (Churrasqueiro_Home_Page.C > 0)
                    {
                        // Children get only a vegetarian slider, no drinking one.
                        QtdCriancas_Vegetarianas_Slider.Maximum = Churrasqueiro_Home_Page.C;
                        QtdCriancas_Vegetarianas_Slider.Value = 0;
                    }
                    else
                    {
                        CriancasVegetarianos_ControlGrid.IsVisible = false;
                    }

                    // The notice shows only when there are no adults; e.g. H = 0, M = 0, C = 3
                    // makes it visible.
                    Msg_ChurrasSemBebidaAlcool_Control_Grid.IsVisible = ValidaChurrasSemBebidasAlcool();

                    // Restores the saved choices; when this changes Value, the handlers below
                    // refresh the labels and write the same numbers back to storage.
                    MeusAmigos_Slider.Value = Mercado.StorageChurrasqueiro.Churrasco_AmigosComem;
                    TempoChurras_Slider.Value = Mercado.StorageChurrasqueiro.Churrasco_Tempo;
                });
            }).Start();

            PrimeiraEntradaThisPage();
        }

        bool ValidaChurrasSemBebidasAlcool()
        {
            // True only when the men and women counts sum to zero.
            if ((Churrasqueiro_Home_Page.H + Churrasqueiro_Home_Page.M) == 0)
                return true;
            else
                return false;
        }

        async void PrimeiraEntradaThisPage()
        {
            // The flag is cleared before the alert is awaited, so the prompt appears on the first
            // visit only, whichever button is chosen.
            if (Mercado.StorageChurrasqueiro.Churrasco_PrimeiraEntradaAjustes)
            {
                Mercado.StorageChurrasqueiro.Churrasco_PrimeiraEntradaAjustes = false;
                // DisplayAlert returns true for the accept button, "Configurar agora", which opens
                // the configuration page; the other button leaves the defaults.
                if(await DisplayAlert(Mercado.StorageEmpresa.NomeLoja, "As configurações de quantidades de carnes e cervejas estão no padrão. \n\nVocê pode entrar nas configurações e ajustar do seu jeito :)", "Configurar agora", "Deixar no padrão"))
                {
                    await this.Navigation.PushAsync(new Churrasqueiro_Configuracoes_Page());
                }
            }
        }

        void SetLabel(Label label, int valor)
        {
            // The stored text is appended to the format string after a doubled space is collapsed
            // to one, so any {1} in it receives "s" when valor is above 1, and nothing for 0 or 1.
            label.Text = string.Format("{0} " + Mercado.StorageChurrasqueiro.Churrasco_TipoCerveja.Replace("  ", " "), valor, valor > 1 ? "s" : "");
        }

        void MeusAmigos_Slider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            // Cases 0, 1 and 2 match only exact whole values, since Value is a double; anything
            // else, such as 1.4 from a drag, falls to the default "Normal".
            switch (MeusAmigos_Slider.Value)
            {
                case 0:
                    MeusAmigos_Label.Text = "Pouco";
                    break;

                case 1:
                    MeusAmigos_Label.Text = "Normal";
                    break;

                case 2:
                    MeusAmigos_Label.Text = "Muito";
                    break;

                default:
                    MeusAmigos_Label.Text = "Normal";
                    break;
            }

            // Format "N0" rounds to a whole number before parsing; 1.6 becomes "2" and is stored
            // as 2.
            Mercado.StorageChurrasqueiro.Churrasco_AmigosComem = int.Parse(MeusAmigos_Slider.Value.ToString("N0"));
        }

        void MeusAmigos_Soma_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            // Steps by one only while inside the slider's range; the new Value raises
            // ValueChanged, which updates the label and the stored value.
            if (MeusAmigos_Slider.Value < MeusAmigos_Slider.Maximum)
            {
                MeusAmigos_Slider.Value += 1;
            }
        }

        void MeusAmigos_Subtrai_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            if (MeusAmigos_Slider.Value > MeusAmigos_Slider.Minimum)
            {
                MeusAmigos_Slider.Value -= 1;
            }
        }

        void TempoChurras_Slider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            // The slider holds an index, not hours; 2.7 rounds to 3 and shows "12h", and the index
            // 3 is what gets stored.
            TempoChurras_Label.Text = CastHora(int.Parse(TempoChurras_Slider.Value.ToString("N0")));

            Mercado.StorageChurrasqueiro.Churrasco_Tempo = int.Parse(TempoChurras_Slider.Value.ToString("N0"));
        }

        string CastHora(int valor)
        {
            // Indexes 0 to 3 map to 2h, 4h, 6h and 12h; any other value shows "2h".
            switch(valor)
            {
                //2h
                case 0:
                    return "2h";

                //4h
                case 1:
                    return "4h";

                //6h
                case 2:
                    return "6h";

                //12h
                case 3:
                    return "12h";

                default:
                    return "2h";
            }
        }

        void TempoChurras_Subtrai_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            // Steps by one within the slider's range, so TempoChurras_Slider_ValueChanged relabels
            // and stores the new index.
            if (TempoChurras_Slider.Value > TempoChurras_Slider.Minimum)
            {
                TempoChurras_Slider.Value -= 1;
            }
        }

        void TempoChurras_Soma_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            if (TempoChurras_Slider.Value < TempoChurras_Slider.Maximum)
            {
                TempoChurras_Slider.Value += 1;
            }
        }

        async void Calcular_Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Opens the item list page; the static counts and stored choices stay as set on this
            // page.
            await this.Navigation.PushAsync(new Churrasqueiro_ListaItens_Page());
        }

        void QtdHomens_Bebem_Slider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            // The label shows the value rounded by "N0", and the count is parsed back from that
            // text, so label and count always agree; 3.4 shows and stores 3.
            QtdHomens_Bebem_Label.Text = QtdHomens_Bebem_Slider.Value.ToString("N0");
            HomensBebe = int.Parse(QtdHomens_Bebem_Label.Text.Trim());
        }

        void QtdHomensBebem_Subtrai_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            // Steps by one within the range, which for men runs up to H.
            if (QtdHomens_Bebem_Slider.Value > QtdHomens_Bebem_Slider.Minimum)
            {
                QtdHomens_Bebem_Slider.Value -= 1;
            }
        }

        void QtdHomensBebem_Soma_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            if (QtdHomens_Bebem_Slider.Value < QtdHomens_Bebem_Slider.Maximum)
            {
                QtdHomens_Bebem_Slider.Value += 1;
            }
        }

        void QtdMulheres_Bebem_Slider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            // Same rounding and parse-back as for men, writing MulheresBebe.
            QtdMulheres_Bebem_Label.Text = QtdMulheres_Bebem_Slider.Value.ToString("N0");
            MulheresBebe = int.Parse(QtdMulheres_Bebem_Label.Text.Trim());
        }

        void QtdMulheresBebem_Subtrai_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            if (QtdMulheres_Bebem_Slider.Value > QtdMulheres_Bebem_Slider.Minimum)
            {
                QtdMulheres_Bebem_Slider.Value -= 1;
            }
        }

        void QtdMulheresBebem_Soma_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            // Steps up by one, never past the women count M set as Maximum.
            if (QtdMulheres_Bebem_Slider.Value < QtdMulheres_Bebem_Slider.Maximum)
            {
                QtdMulheres_Bebem_Slider.Value += 1;
            }
        }

        void QtdHomens_Vegetarianos_Slider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            // Rounded, shown, and parsed back into HomensVegeratiano.
            QtdHomens_Vegetarianos_Label.Text = QtdHomens_Vegetarianos_Slider.Value.ToString("N0");
            HomensVegeratiano = int.Parse(QtdHomens_Vegetarianos_Label.Text.Trim());
        }

        void QtdHomensVegetarianos_Subtrai_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            if (QtdHomens_Vegetarianos_Slider.Value > QtdHomens_Vegetarianos_Slider.Minimum)
            {
                QtdHomens_Vegetarianos_Slider.Value -= 1;
            }
        }

        void QtdHomensVegetarianos_Soma_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            if (QtdHomens_Vegetarianos_Slider.Value < QtdHomens_Vegetarianos_Slider.Maximum)
            {
                QtdHomens_Vegetarianos_Slider.Value += 1;
            }
        }

        void QtdMulheres_Vegetarianas_Slider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            // Rounded, shown, and parsed back into MulheresVegetarianas.
            QtdMulheres_Vegetarianas_Label.Text = QtdMulheres_Vegetarianas_Slider.Value.ToString("N0");
            MulheresVegetarianas = int.Parse(QtdMulheres_Vegetarianas_Label.Text.Trim());
        }

        void QtdMulheresVegetarianas_Subtrai_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            if (QtdMulheres_Vegetarianas_Slider.Value > QtdMulheres_Vegetarianas_Slider.Minimum)
            {
                QtdMulheres_Vegetarianas_Slider.Value -= 1;
            }
        }
        void QtdMulheresVegetarianas_Soma_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            if (QtdMulheres_Vegetarianas_Slider.Value < QtdMulheres_Vegetarianas_Slider.Maximum)
            {
                QtdMulheres_Vegetarianas_Slider.Value += 1;
            }
        }

        void QtdCriancas_Vegetarianas_Slider_ValueChanged(System.Object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            // Rounded, shown, and parsed back into CriancasVegetarianas, bounded by the children
            // count C.
            QtdCriancas_Vegetarianas_Label.Text = QtdCriancas_Vegetarianas_Slider.Value.ToString("N0");
            CriancasVegetarianas = int.Parse(QtdCriancas_Vegetarianas_Label.Text.Trim());
        }

        void QtdCriancasVegetarianas_Subtrai_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            if (QtdCriancas_Vegetarianas_Slider.Value > QtdCriancas_Vegetarianas_Slider.Minimum)
            {
                QtdCriancas_Vegetarianas_Slider.Value -= 1;
            }
        }

        void QtdCriancasVegetarianas_Soma_ButtonClicked(System.Object sender, System.EventArgs e)
        {
            // Steps up by one, never past C.
            if (QtdCriancas_Vegetarianas_Slider.Value < QtdCriancas_Vegetarianas_Slider.Maximum)
            {
                QtdCriancas_Vegetarianas_Slider.Value += 1;
            }
        }

        async void Confuguracoes_ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            // Opens the same configuration page the first-visit prompt offers.
            await this.Navigation.PushAsync(new Churrasqueiro_Configuracoes_Page());
        }
    }
}
