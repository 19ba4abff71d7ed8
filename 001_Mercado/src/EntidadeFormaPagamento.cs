/*
 * Payment method record with a Troco flag and decimal TaxaEntrega and SeuTroco amounts; nothing
 * here relates them.
 */
namespace Mercado
{
    public class EntidadeFormaPagamento
    {
        public int CodFormaPagamento { get; set; }
        public string NomeFormaPagamento { get; set; }
        public bool Troco { get; set; }
        public string UrlFormaPagamento { get; set; }
        public decimal TaxaEntrega { get; set; }
        public decimal SeuTroco { get; set; }
    }
}
