/*
 * Data contract naming the serialized keys for a company, branch, "difuso" value and order id,
 * used to request a stored cart.
 */
using System.Runtime.Serialization;

namespace Mercado.DC
{
    [DataContract]
    public class DCRecuperaCarrinho
    {
        [DataMember(Name = "id_empresa")]
        public int IdEmpresa { get; set; }

        [DataMember(Name = "id_filial")]
        public int IdFilial { get; set; }

        [DataMember(Name = "difuso")]
        public int Difuso { get; set; }

        [DataMember(Name = "id_pedido")]
        public int IdPedido { get; set; }
    }
}
