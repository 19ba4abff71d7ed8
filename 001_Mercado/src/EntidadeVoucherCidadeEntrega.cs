/*
 * Per-city voucher rule: whether vouchers are allowed and the minimum purchase there.
 */
namespace Mercado
{
    public class EntidadeVoucherCidadeEntrega
    {
        public bool IsPermiteVoucher { get; set; }
        public decimal ValorMinimoCompra { get; set; }
        public int IdCidade { get; set; }
        public string NomeCidade { get; set; }
    }
}
