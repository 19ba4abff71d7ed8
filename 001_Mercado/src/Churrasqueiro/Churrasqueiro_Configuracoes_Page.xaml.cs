/*
 * Settings page for the barbecue calculator. It loads five stored values into sliders: average
 * beer per man and per woman, and grams of meat per man, woman and child. Each slider's
 * ValueChanged handler rounds the value to a whole number, writes it back to
 * Mercado.StorageChurrasqueiro and refreshes its label. The plus and minus buttons only move a
 * slider by one within its range, so saving happens in those handlers. Beer labels use a stored
 * container-type template chosen from an action sheet, which opens by itself the first time the
 * page is built.
 */
using System;
using NavigableElement = Xamarin.Forms.NavigableElement;
using Style = Xamarin.Forms.Style;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Churrasqueiro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Churrasqueiro_Configuracoes_Page : ContentPage
    {
        public Churrasqueiro_Configuracoes_Page()
        {
            // InitializeComponent must run first, because StartValues reads and writes the sliders
            // and labels declared in XAML.
            InitializeComponent();
            
            StartValues();
        }

        private void StartValues()
        {
            // Assigning Value raises the slider's ValueChanged handler when the value actually
            // changes, and that handler saves the value straight back to storage. Xamarin.Forms
            // clamps Value to the slider's Minimum and Maximum, so a stored value outside that
            // range is replaced by the clamped one.
            HomensBebe_Media_Slider.Value = Mercado.StorageChurrasqueiro.Churrasco_HomemBebe;
            MulheresBebe_Media_Slider.Value = Mercado.StorageChurrasqueiro.Churrasco_MulherBebe;

            // The labels are set explicitly because ValueChanged does not fire when the stored
            // value equals the slider's current value.
            SetLabel(HomensBebe_Media_Label, Mercado.StorageChurrasqueiro.Churrasco_HomemBebe);
            SetLabel(MulheresBebe_Media_Label, Mercado.StorageChurrasqueiro.Churrasco_MulherBebe);

            Homem_GramasCarne_Slider.Value = Mercado.StorageChurrasqueiro.Churrasco_HomemGramasCarne;
            Mulher_GramasCarne_Slider.Value = Mercado.StorageChurrasqueiro.Churrasco_MulherGramasCarne;
            Crianca_GramasCarne_Slider.Value = Mercado.StorageChurrasqueiro.Churrasco_CriancaGramasCarne;

            PrimeiraEntradaThisPage();
        }
        private void PrimeiraEntradaThisPage()
        {
            // The flag is cleared before the sheet opens, so the prompt appears only once even if
            // the user dismisses it without choosing.
            if (Mercado.StorageChurrasqueiro.Churrasco_PrimeiraEntradaConfiguracoes)
            {
                Mercado.StorageChurrasqueiro.Churrasco_PrimeiraEntradaConfiguracoes = false;

                AlteraTipoCerveja();
            }
        }
        /// <summary>
        /// The stored type holds a "{1}" slot for the plural suffix. With the type "Lata{1} 350ml",
        /// a value of 3 gives "3 Latas 350ml" and a value of 1 gives "1 Lata 350ml".
        /// </summary>
        private void SetLabel(Label label, int valor)
            => label.Text = string.Format("{0} " + Mercado.StorageChurrasqueiro.Churrasco_TipoCerveja.Replace("  ", " "), valor, valor > 1 ? "s" : "");

        private void QtdHomemBebe_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // N0 rounds to the nearest whole number, so a slider at 2.6 becomes "3" and then 3,
            // and storage only ever receives the integer.
            var valor = int.Parse(HomensBebe_Media_Slider.Value.ToString("N0"));

            SetLabel(HomensBebe_Media_Label, valor);

            Mercado.StorageChurrasqueiro.Churrasco_HomemBebe = valor;
        }
        private void QtdHomemBebe_Subtrai_Button(object sender, EventArgs e)
        {
            // The guard keeps the slider within its range. The change itself raises ValueChanged,
            // which does the label update and the saving.
            if (HomensBebe_Media_Slider.Value > HomensBebe_Media_Slider.Minimum)
            {
                HomensBebe_Media_Slider.Value -= 1;
            }
        }
        private void QtdHomemBebe_Soma_Button(object sender, EventArgs e)
        {
            if (HomensBebe_Media_Slider.Value < HomensBebe_Media_Slider.Maximum)
            {
                HomensBebe_Media_Slider.Value += 1;
            }
        }

        private void QtdMulherBebe_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var valor = int.Parse(MulheresBebe_Media_Slider.Value.ToString("N0"));

            SetLabel(MulheresBebe_Media_Label, valor);

            Mercado.StorageChurrasqueiro.Churrasco_MulherBebe = valor;
        }
        private void QtdMulherBebe_Soma_ButtonClicked(object sender, EventArgs e)
        {
            if (MulheresBebe_Media_Slider.Value < MulheresBebe_Media_Slider.Maximum)
            {
                MulheresBebe_Media_Slider.Value += 1;
            }
        }
        private void QtdMulherBebe_Subtrai_ButtonClicked(object sender, EventArgs e)
        {
            if (MulheresBebe_Media_Slider.Value > MulheresBebe_Media_Slider.Minimum)
            {
                MulheresBebe_Media_Slider.Value -= 1;
            }
        }

        private void Homem_GramasCarne_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The label shows whole grams, so a slider value of 250.4 reads "250g".
            Homem_GramasCarne_Label.Text = Homem_GramasCarne_Slider.Value.ToString("N0") + "g";
            Mercado.StorageChurrasqueiro.Churrasco_HomemGramasCarne = int.Parse(Homem_GramasCarne_Slider.Value.ToString("N0"));
        }
        private void Homem_GramasCarne_Subtrai_ButtonClicked(object sender, EventArgs e)
        {
            if (Homem_GramasCarne_Slider.Value > Homem_GramasCarne_Slider.Minimum)
            {
                Homem_GramasCarne_Slider.Value -= 1;
            }
        }
        private void Homem_GramasCarne_Soma_ButtonClicked(object sender, EventArgs e)
        {
            if (Homem_GramasCarne_Slider.Value < Homem_GramasCarne_Slider.Maximum)
            {
                Homem_GramasCarne_Slider.Value += 1;
            }
        }

        private void Mulher_GramasCarne_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Mulher_GramasCarne_Label.Text = Mulher_GramasCarne_Slider.Value.ToString("N0") + "g";
            Mercado.StorageChurrasqueiro.Churrasco_MulherGramasCarne = int.Parse(Mulher_GramasCarne_Slider.Value.ToString("N0"));
        }
        private void Mulher_GramasCarne_Subtrai_ButtonClicked(object sender, EventArgs e)
        {
            if (Mulher_GramasCarne_Slider.Value > Mulher_GramasCarne_Slider.Minimum)
            {
                Mulher_GramasCarne_Slider.Value -= 1;
            }
        }
        private void Mulher_GramasCarne_Soma_ButtonClicked(object sender, EventArgs e)
        {
            if (Mulher_GramasCarne_Slider.Value < Mulher_GramasCarne_Slider.Maximum)
            {
                Mulher_GramasCarne_Slider.Value += 1;
            }
        }

        private void Crianca_GramasCarne_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Crianca_GramasCarne_Label.Text = Crianca_GramasCarne_Slider.Value.ToString("N0") + "g";
            Mercado.StorageChurrasqueiro.Churrasco_CriancaGramasCarne = int.Parse(Crianca_GramasCarne_Slider.Value.ToString("N0"));
        }
        private void Crianca_GramasCarne_Subtrai_ButtonClicked(object sender, EventArgs e)
        {
            if (Crianca_GramasCarne_Slider.Value > Crianca_GramasCarne_Slider.Minimum)
            {
                Crianca_GramasCarne_Slider.Value -= 1;
            }
        }
        private void Crianca_GramasCarne_Soma_ButtonClicked(object sender, EventArgs e)
        {
            if (Crianca_GramasCarne_Slider.Value < Crianca_GramasCarne_Slider.Maximum)
            {
                Crianca_GramasCarne_Slider.Value += 1;
            }
        }

        /// <summary>
        /// The tap gesture and the toolbar item open the same picker.
        /// </summary>
        private void AlteraTipoCerveja_TapGestureRecognizer_Tapped(object sender, EventArgs e) => AlteraTipoCerveja();
        private void TipoCerveja_ToolbarItem_Clicked(object sender, EventArgs e) => AlteraTipoCerveja();
        /// <summary>
        /// This is async void and the constructor does not await it, so the chosen type is applied
        /// after construction has finished.
        /// </summary>
        private async void AlteraTipoCerveja()
        {
            // With null cancel and destruction buttons, only the nine container options appear.
            // Dismissing the sheet returns null.
            var acao = await DisplayActionSheet("Escolha o tipo de cerveja.", null, null, "Lata 550ml", "Lata 473ml", "Lata 350ml", "Lata 300ml", "Lata 269ml", "Garrafa 1L", "Garrafa 600ml", "Garrafa 550ml", "Garrafa 355ml");

            if (acao != null)
            {
                // Every space becomes "{1} ", so "Garrafa 600ml" is stored as "Garrafa{1} 600ml",
                // the template that SetLabel fills.
                Mercado.StorageChurrasqueiro.Churrasco_TipoCerveja = acao.Replace(" ", "{1} ");
            }

            // Both beer labels are rebuilt even when the sheet was dismissed, so they keep showing
            // the previously stored type.
            SetLabel(HomensBebe_Media_Label, Mercado.StorageChurrasqueiro.Churrasco_HomemBebe);
            SetLabel(MulheresBebe_Media_Label, Mercado.StorageChurrasqueiro.Churrasco_MulherBebe);
        }
    }
}
