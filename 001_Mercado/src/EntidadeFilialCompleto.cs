/*
 * Fuller branch record that embeds its EntidadeEndereco, adds pickup and delivery flags and
 * preformatted address lines, and exposes a title color for Xamarin.Forms.
 */
using Xamarin.Forms;

namespace Mercado
{
    public class EntidadeFilialCompleto
    {
        public int IdEmpresa { get; set; }
        public int IdFilial { get; set; }
        public string NomeFilial { get; set; }

        public string Url { get; set; }

        public string TelFixo { get; set; }

        public string TelCelular { get; set; }

        public bool IsRetirada { get; set; }
        public bool IsEntrega { get; set; }
        public EntidadeEndereco Endereco { get; set; }
        public string LogradouroNumero { get; set; }
        public string BairroCidadeEstado { get; set; }
        public bool IsControlaDistanciEntregaEndereco { get; set; }

        /// <summary>
        /// Computed, not stored: every read returns Stylesheet.DefaultBackgroundColor, so all
        /// branches get the same color and there is no setter.
        /// </summary>
        public Color CorTitulo {
            get {

                return Stylesheet.DefaultBackgroundColor;
            }
        }
    }
}
