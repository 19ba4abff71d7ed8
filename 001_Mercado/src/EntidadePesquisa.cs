/*
 * Search entry with lowercase label, value and id properties.
 */
namespace Mercado
{
    public class EntidadePesquisa
    {
        public string label { get; set; }
        public int value { get; set; }
        public int id { get; set; }
    }
}
