/*
 * Login request contract with email, password and company id, sent as email, senha and idEmpresa.
 */
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCLogin
    {

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "senha")]
        public string Senha { get; set; }

        [DataMember(Name = "idEmpresa")]
        public int IdEmpresa { get; set; }
    }
}
