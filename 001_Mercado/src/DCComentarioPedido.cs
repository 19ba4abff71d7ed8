/*
 * Data contract that attaches a free-text comment to an order identified by its integer code.
 */
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCComentarioPedido
    {
        [DataMember(Name = "codPedido")]
        public int CodPedido { get; set; }

        [DataMember(Name = "comentario")]
        public string Comentario { get; set; }
    }
}
