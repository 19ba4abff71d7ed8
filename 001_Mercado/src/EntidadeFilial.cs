/*
 * Branch record; EnderecoId holds an address key instead of the embedded address object that
 * EntidadeFilialCompleto carries.
 */
namespace Mercado
{
    public class EntidadeFilial
    {
        public int Id { get; set; }
        public string NomeFilial { get; set; }

        public string Url { get; set; }

        public string TelFixo { get; set; }

        public string TelCelular { get; set; }

        public int EnderecoId { get; set; }
    }
}
