/*
 * Action for a banner click: a MetodoEvento plus one int and one string parameter.
 */
namespace Mercado
{
    public class EntidadeEventoBannerClick
    {
        public MetodoEvento Metodo { get; set; }

        public int ParamentroInt { get; set; }

        public string ParamentroString { get; set; }
    }
}
