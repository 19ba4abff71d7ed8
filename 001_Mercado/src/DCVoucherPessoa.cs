/*
 * Plain holder for a coupon check by person; it has no DataContract attributes, so no wire names
 * are mapped here.
 */
namespace Mercado
{
    public class DCVoucherPessoa
    {
        public string CodigoCupom { get; set; }

        public bool IsRetirada { get; set; }

        public int IdEmpresa { get; set; }

        public int IdPessoa { get; set; }

        public int IdEnderecoSelecionado { get; set; }

        public decimal ValorTotalCompra { get; set; }
    }
}
