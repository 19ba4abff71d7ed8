/*
 * Recipe search request contract with the word to search, an integer index and an integer return
 * quantity, each under its DataMember key.
 */
using System;
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCPesquisaReceita
    {
        [DataMember(Name = "palavraPesquisar")]
        public string PalavraPesquisar { get; set; }

        [DataMember(Name = "index")]
        public int Index { get; set; }

        [DataMember(Name = "quantidadeRetorno")]
        public int QuantidadeRetorno { get; set; }
    }
}
