/*
 * Voucher check result: a validity flag, a message and the voucher itself.
 */
namespace Mercado
{
    public class EntidadeValidaVoucher
    {
        public bool IsValido { get; set; }
        public string Mensagem { get; set; }
        public EntidadeVoucher Voucher { get; set; }
    }
}
