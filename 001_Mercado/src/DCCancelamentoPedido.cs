/*
 * Data contract carrying an order code and the cancellation reason text, keyed codPedido and
 * mensagemMotivo.
 */
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCCancelamentoPedido
    {
        [DataMember(Name = "codPedido")]
        public int CodPedido { get; set; }

        [DataMember(Name = "mensagemMotivo")]
        public string MensagemMotivo { get; set; }
    }
}
