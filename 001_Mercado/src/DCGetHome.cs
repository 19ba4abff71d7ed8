/*
 * Request data contract for the home screen: a company code and two integer limits, max_itens and
 * max_secoes.
 */
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCGetHome
    {
        [DataMember(Name = "cod_empresa")]
        public int CodEmpresa { get; set; }

        [DataMember(Name = "max_itens")]
        public int MaxItens { get; set; }

        [DataMember(Name = "max_secoes")]
        public int MaxSecoes { get; set; }
    }
}
