/*
 * Lets the user set how many men, women and children attend, keeping each slider, its count label
 * and the running total in step; the men's count can also be chosen from a picker. Pressing
 * calculate copies the three label counts into the static fields and opens the next page only when
 * the sum is above zero. The picker is filled asynchronously, so it is still empty when
 * StartValues first fills the labels.
 */
using Xamarin.Forms;

namespace Churrasqueiro
{
    public partial class Churrasqueiro_Home_Page : ContentPage
    {
        /// <summary>
        /// Static, so the last submitted counts outlive this page instance.
        /// </summary>
        public static int H, M, C;
        public Churrasqueiro_Home_Page()
        {
            InitializeComponent();

            Awake();
            StartValues();
        }

        void Awake()
        {
            // The worker thread only queues work on the main thread, so the picker is filled on
            // the UI thread shortly after the constructor returns.
            new System.Threading.Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    for (int i = 0; i <= 100; i++)
                    {
                        Homens_Picker.Items.Add(i.ToString());
                    }
                    // Selecting index 0 fires Homens_Picker_SelectedIndexChanged, which sets the
                    // men's slider to 0.
                    Homens_Picker.SelectedIndex = 0;
                });

            }) { IsBackground = true }.Start();
        }

        void StartValues()
        {
            // These use plain ToString, unlike the "N0" format in the ValueChanged handlers.
            Homens_Label.Text = Homem_Slider.Value.ToString();
            Mulheres_Label.Text = Mulher_Slider.Value.ToString();
            Criancas_Label.Text = Crianca_Slider.Value.ToString();

        }

        #region GERENCIAMENTO BOTOES
        private void Homem_Soma_ButtonClicked(object sender, System.EventArgs e)
        {
            // The bound check keeps a click at the maximum from changing anything.
            if (Homem_Slider.Value < Homem_Slider.Maximum)
                Homem_Slider.Value++;
        }

        private void Homem_Subtrai_ButtonClicked(object sender, System.EventArgs e)
        {
            if (Homem_Slider.Value > Homem_Slider.Minimum)
                Homem_Slider.Value--;
        }

        private void Mulher_Soma_ButtonClicked(object sender, System.EventArgs e)
        {
            if (Mulher_Slider.Value < Mulher_Slider.Maximum)
                Mulher_Slider.Value++;
        }

        private void Mulher_Subtrai_ButtonClicked(object sender, System.EventArgs e)
        {
            if (Mulher_Slider.Value > Mulher_Slider.Minimum)
                Mulher_Slider.Value--;
        }

        private void Crianca_Soma_ButtonClicked(object sender, System.EventArgs e)
        {
            if (Crianca_Slider.Value < Crianca_Slider.Maximum)
                Crianca_Slider.Value++;
        }

        private void Crianca_Subtrai_ButtonClicked(object sender, System.EventArgs e)
        {
            if (Crianca_Slider.Value > Crianca_Slider.Minimum)
                Crianca_Slider.Value--;
        }
        #endregion

        #region GERENCIAMENTO SLIDERS
        private void Homem_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Homens_Label.Text = Homem_Slider.Value.ToString("N0");
            // The picker holds strings, so this selects the item whose text equals the label, e.g.
            // 5 gives the item "5"; its change handler writes the same value back to the slider.
            Homens_Picker.SelectedItem = Homens_Label.Text;
            CalculaTotalConvidados();
        }

        private void Homens_Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Parses the picked text, e.g. "12" becomes 12, which drives
            // Homem_Slider_ValueChanged.
            Homem_Slider.Value = int.Parse(Homens_Picker.SelectedItem.ToString());
        }

        private void Mulher_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Mulheres_Label.Text = Mulher_Slider.Value.ToString("N0");
            CalculaTotalConvidados();
        }

        private void Crianca_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Criancas_Label.Text = Crianca_Slider.Value.ToString("N0");
            CalculaTotalConvidados();
        }
        #endregion

        #region BOTAO CALCULAR

        private async void Calcular_Button_Clicked(object sender, System.EventArgs e)
        {
            // Counts come from the label text, which mirrors the sliders.
            H = int.Parse(Homens_Label.Text);
            M = int.Parse(Mulheres_Label.Text);
            C = int.Parse(Criancas_Label.Text);
            if ((H + M + C) > 0)
                await Navigation.PushAsync(new Churrasqueiro_Ajustes_Page());
            else
                await DisplayAlert("Seu churrasco não tem convidados?", "Por favor\nSelecione a quantidade de pessoas que vão em seu churrasco.", "Ok");
        }
        #endregion

        #region FUNCOES AUXILIARES
        void SetLabel(Label label, int valor)
        {
            // Adds "s" only above one: 1 gives "1 Lata", 3 gives "3 Latas", and 0 gives "0 Lata".
            label.Text = string.Format("{0} Lata{1}", valor, valor > 1 ? "s" : "");
        }

        void SetLabelSlider(Label label, Slider slider, int valor)
        {
            // The slider is set first, so the label text written next stays even if a slider
            // handler also writes a label.
            slider.Value = valor;
            label.Text = string.Format("{0} Lata{1}", valor, valor > 1 ? "s" : "");
        }

        void CalculaTotalConvidados()
        {
            // Sums the three label texts, e.g. 2, 3 and 1 give "6".
            TotalConvidados_Label.Text = (int.Parse(Homens_Label.Text) + int.Parse(Mulheres_Label.Text) + int.Parse(Criancas_Label.Text)).ToString();
        }
        #endregion
    }
}
