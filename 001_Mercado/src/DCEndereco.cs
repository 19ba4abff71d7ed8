/*
 * Data contract for a customer address: its own id, the owning person's id, street fields, postal
 * code, city and state as strings, and a flag that marks the main address. Numero and CEP are
 * strings, so leading zeros and non-digit characters pass through unchanged.
 */
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCEndereco
    {
        /// <summary>
        /// Serialized as id, although the property is named EnderecoId.
        /// </summary>
        [DataMember(Name = "id")]
        public int EnderecoId { get; set; }

        [DataMember(Name = "pessoa_id")]
        public int PessoaId { get; set; }

        [DataMember(Name = "logradouro")]
        public string Logradouro { get; set; }

        [DataMember(Name = "numero")]
        public string Numero { get; set; }

        [DataMember(Name = "cep")]
        public string CEP { get; set; }

        [DataMember(Name = "bairro")]
        public string Bairro { get; set; }

        [DataMember(Name = "complemento")]
        public string Complemento { get; set; }

        [DataMember(Name = "observacao")]
        public string Observacao { get; set; }

        [DataMember(Name = "is_principal")]
        public bool IsPrincipal { get; set; }

        [DataMember(Name = "cidade")]
        public string Cidade { get; set; }

        [DataMember(Name = "estado")]
        public string Estado { get; set; }
    }
}
