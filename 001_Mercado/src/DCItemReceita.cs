/*
 * Data contract for a recipe ingredient group: a name, a category id and a list of item strings;
 * DCReceita holds a list of these.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCItemReceita
    {
        [DataMember(Name = "nome")]
        public string Nome { get; set; }

        [DataMember(Name = "itemCategoriaId")]
        public int ItemCategoriaId { get; set; }

        [DataMember(Name = "itens")]
        public List<string> Itens { get; set; }
    }
}
