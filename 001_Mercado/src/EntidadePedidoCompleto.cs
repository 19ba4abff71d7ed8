/*
 * Full order record: the date, totals and fees are stored as preformatted strings rather than
 * numbers, beside the Produtos line items and the voucher result text.
 */
using System.Collections.Generic;

namespace Mercado
{
    public class EntidadePedidoCompleto
    {
        public int CodPedido { get; set; }
        public string DataPedido { get; set; }
        public string FormaPagamento { get; set; }
        public string TaxaEntregaOuRetirada { get; set; }
        public string TotalCompra { get; set; }
        public string TotalPedido { get; set; }
        public bool IsRetirarLoja { get; set; }
        public int StatusPedido { get; set; }
        public string MotivoCancelamento { get; set; }
        public List<EntidadeProdutoCarrinho> Produtos { get; set; }
        public string ValorResultadoVoucher { get; set; }
        public string MensagemResultadoVoucher { get; set; }
    }
}
