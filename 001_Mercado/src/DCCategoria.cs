/*
 * Data contract for a category: a numeric id, a display name and a photo URL string, serialized as
 * id, nomeCategoria and urlFoto; DCReceita embeds it.
 */
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCCategoria
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "nomeCategoria")]
        public string NomeCategoria { get; set; }

        [DataMember(Name = "urlFoto")]
        public string UrlFoto { get; set; }
    }
}
