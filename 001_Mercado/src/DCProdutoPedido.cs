/*
 * Data contract for one product line of an order: product, branch, order and user ids, quantity,
 * purchase price, club savings and a note.
 */
using System;
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCProdutoPedido
    {
        [DataMember(Name = "id_produto_empresa")]
        public Int64 IdProdutoEmpresa { get; set; }

        [DataMember(Name = "id_filial")]
        public int IdFilial { get; set; }

        [DataMember(Name = "id_pedido")]
        public int IdPedido { get; set; }

        [DataMember(Name = "id_usuario")]
        public int IdUsuario { get; set; }

        /// <summary>
        /// Decimal, so fractional quantities such as 0.5 pass through unchanged.
        /// </summary>
        [DataMember(Name = "quantidade")]
        public decimal Quantidade { get; set; }

        [DataMember(Name = "preco_compra")]
        public decimal PrecoCompra { get; set; }

        [DataMember(Name = "valor_economia_clube")]
        public decimal ValorEconomiaClube { get; set; }

        [DataMember(Name = "observacao")]
        public string Observacao { get; set; }

        /// <summary>
        /// The properties and wire keys difuso and dipositivo are used as spelled, so the
        /// counterpart must send exactly these keys.
        /// </summary>
        [DataMember(Name = "difuso")]
        public int Difuso { get; set; }

        [DataMember(Name = "dipositivo")]
        public Int16 Dipositivo { get; set; }
    }
}
