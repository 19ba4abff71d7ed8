/*
 * Minimum purchase amount for one city, flagged when it is the main city.
 */
namespace Mercado
{
    public class EntidadeValorMinimiCompraCidadeEntrega
    {
        public int IdCidade { get; set; }
        public bool IsCidadePrincipal { get; set; }
        public decimal ValorMinimoCompra { get; set; }
    }
}
