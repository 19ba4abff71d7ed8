/*
 * Address model for display, with computed one-line strings and a projection to
 * EntidadeEnderecoResumido built from its fields.
 */
namespace Mercado
{
    public class EntidadeEndereco
    {
        public int EnderecoId { get; set; }

        public string Logradouro { get; set; }

        public string Numero { get; set; }

        public string CEP { get; set; }

        public string Bairro { get; set; }

        public string Complemento { get; set; }

        public string Observacao { get; set; }

        public bool IsPrincipal { get; set; }

        public int IdCidade { get; set; }

        public string Cidade { get; set; }

        public string Estado { get; set; }

        /// <summary>
        /// These three are stored values that callers set; they are separate from the computed
        /// EnderecoLogradouroNumero and EnderecoBairroCidade below.
        /// </summary>
        public string LogradouroNumero { get; set; }

        public string BairroCidadeEstado { get; set; }

        public string BairroComplemento { get; set; }

        public string EnderecoLogradouroNumero { get { return $"{Logradouro}, {Numero}"; } }

        public string EnderecoBairroCidade { get { return $"{Bairro} - {Cidade}"; } }

        /// <summary>
        /// Builds a new object on every read, so edits to the result do not flow back here. Estado
        /// fills both NomeEstado and SiglaEstado. Example: Bairro Centro, Cidade Campinas and
        /// Estado SP give BairroCidadeEstado "Centro - Campinas/SP"; a null Logradouro with Numero
        /// 10 gives LogradouroNumero ", 10".
        /// </summary>
        public EntidadeEnderecoResumido EntidadeEnderecoResumido
        {
            get
            {
                return new EntidadeEnderecoResumido()
                {
                    CodEndereco = EnderecoId,
                    Cep = CEP,
                    Logradouro = Logradouro,
                    Bairro = Bairro,
                    Cidade = Cidade,
                    NomeEstado = Estado,
                    SiglaEstado = Estado,
                    LogradouroNumero = $"{Logradouro}, {Numero}",
                    BairroCidadeEstado = $"{EnderecoBairroCidade}/{Estado}",
                };
            }
        }
    }
}
