/*
 * Holds a condensed address in settable properties only; the combined fields such as
 * BairroCidadeEstado are stored values and are not derived from the separate parts here.
 */
namespace Mercado
{
    public class EntidadeEnderecoResumido
    {
        public int CodEmpresa { get; set; }
        public int CodEndereco { get; set; }
        public string Cep { get; set; }
        public string Logradouro { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string NomeEstado { get; set; }
        public string SiglaEstado { get; set; }
        public string LogradouroNumero { get; set; }
        public string BairroCidadeEstado { get; set; }
        public string CidadeEstadoCep { get; set; }
    }
}
