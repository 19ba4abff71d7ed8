/*
 * Data contract for a recipe: id, name, image bytes, portion and preparation time strings, its
 * category as a nested DCCategoria and its ingredient groups as a list of DCItemReceita.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCReceita
    {
        [DataMember(Name = "dcCategoria")]
        public DCCategoria DcCategoria { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "nomeReceita")]
        public string NomeReceita { get; set; }

        /// <summary>
        /// The image travels inline as a byte array, so the payload grows with the size of the
        /// image.
        /// </summary>
        [DataMember(Name = "imagemReceitaArray")]
        public Byte[] ImagemReceitaArray { get; set; }

        [DataMember(Name = "itemReceita")]
        public List<DCItemReceita> ItemReceita { get; set; }

        [DataMember(Name = "porcaoUN")]
        public string PorcaoUN { get; set; }

        [DataMember(Name = "tempoPreparo")]
        public string TempoPreparo { get; set; }
    }
}
