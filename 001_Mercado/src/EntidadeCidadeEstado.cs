/*
 * Postal code together with its city and state, all held as strings.
 */
namespace Mercado
{
    public class EntidadeCidadeEstado
    {
        public string Cep { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
    }
}
