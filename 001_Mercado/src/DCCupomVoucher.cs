/*
 * Data contract for checking a coupon: company and user codes, coupon name, store-pickup flag and
 * decimal order total.
 */
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]

    public class DCCupomVoucher
    {
        /// <summary>
        /// The serialized key is codido_empresa as spelled here, so the other side must use exactly
        /// that key.
        /// </summary>
        [DataMember(Name = "codido_empresa")]
        public int CodigoEmpresa { get; set;}

        [DataMember(Name = "codigo_usuario")]
        public int CodigoUsuario { get; set; }

        [DataMember(Name = "nome_cupom")]
        public string NomeCupom { get; set; }

        [DataMember(Name = "is_retira_loja")]
        public bool IsRetiradaEmLoja { get; set; }

        [DataMember(Name = "valor_total_pedido")]
        public decimal ValorTotalPedido { get; set; }
    }
}
