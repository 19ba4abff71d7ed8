/*
 * Address lookup result whose lowercase property names stay as they are; renaming them changes
 * which keys a name-based deserializer binds to.
 */
namespace Mercado
{
    public class EntidadeCorreiosEndereco
    {
        public string bairro { get; set; }
        public string cep { get; set; }
        public string cidade { get; set; }
        public string complemento { get; set; }
        public string complemento2 { get; set; }
        public string end { get; set; }
        public long id { get; set; }
        public string uf { get; set; }
    }
}
