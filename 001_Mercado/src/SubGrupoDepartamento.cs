/*
 * Plain data holder pairing an id with a Nome.
 */
namespace Mercado
{
    class SubGrupoDepartamento
    {
        public int id { get; set; }
        public string Nome { get; set; }
    }
}
