/*
 * Sets up the checkout page: one method queues five data-loading calls onto the UI thread, and two
 * methods run the same control-setup sequence, one queued to the UI thread and one inline.
 */
using Xamarin.Forms;

namespace Mercado
{
    public partial class FinalizaPedido_Page : ContentPage
    {
        #region METODOS

        #region CARREGA INFORMAÇÕES DOS WEBSERVICOS

        private void CarregarDados_Web()
        {
            // BeginInvokeOnMainThread returns at once, and the five calls run later on the UI
            // thread in this order, so callers cannot assume the data is loaded when this method
            // returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                RecuperarUsuario_Web();
                Manager_RetirarOrEntrega();
                RecuperarFormasPagamento_Web();
                RecuperarStatusModuloVoucher_Web();
                RecuperarFormasPagamentoOnline_Web();
            });
        }

        #endregion

        #region INICIALIZA CONTROLES DA TELA

        private void InicializaControles_MainThread()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                CreateEventsIconsAba();
                SetColorLayout();
                RemoveAllBackgroundColorContainer();
                SetStartValuesControls();
                isFinalizaPedido_Page = false;
                SetEventLabels();
                LoadProdutosResumo();
                // Only on UWP do the two labels get an explicit background and a left margin of
                // -110, shifting them 110 units left.
                if (Device.RuntimePlatform == "UWP")
                {
                    isCpfNota_Label.BackgroundColor = Color.White;
                    isCpfNota_Label.Margin = new Thickness(-110, 0, 0, 0);
                    IsSalvarDadosCartao__Label.BackgroundColor = Stylesheet.BackgroundColor;
                    IsSalvarDadosCartao__Label.Margin = new Thickness(-110, 0, 0, 0);
                }
            });
        }

        /// <summary>
        /// Runs the same steps as InicializaControles_MainThread, but directly on the calling
        /// thread, so it suits callers already on the UI thread; keep both sequences in step when
        /// editing.
        /// </summary>
        private void InicializaControles()
        {
            CreateEventsIconsAba();
            SetColorLayout();
            RemoveAllBackgroundColorContainer();
            SetStartValuesControls();
            isFinalizaPedido_Page = false;
            SetEventLabels();
            LoadProdutosResumo();
            if (Device.RuntimePlatform == "UWP")
            {
                isCpfNota_Label.BackgroundColor = Color.White;
                isCpfNota_Label.Margin = new Thickness(-110, 0, 0, 0);
                IsSalvarDadosCartao__Label.BackgroundColor = Stylesheet.BackgroundColor;
                IsSalvarDadosCartao__Label.Margin = new Thickness(-110, 0, 0, 0);
            }
        }

        #endregion

        #endregion
    }
}
