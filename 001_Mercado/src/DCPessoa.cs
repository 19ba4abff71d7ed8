/*
 * Data contract for a person account within a company: identity, credentials, CPF, phones, birth
 * date, publicity and club opt-ins, and Int16 status and device codes. The class has no access
 * modifier, so it is internal and visible only inside its own assembly.
 */
using System;
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    class DCPessoa
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "id_empresa")]
        public int IdEmpresa { get; set; }

        [DataMember(Name = "nome")]
        public string Nome { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "senha")]
        public string Senha { get; set; }

        [DataMember(Name = "cpf")]
        public string CPF { get; set; }

        /// <summary>
        /// Kept as a string, so the date format is whatever the sender writes; nothing here parses
        /// it.
        /// </summary>
        [DataMember(Name = "data_nascimento")]
        public string DataNascimento { get; set; }

        [DataMember(Name = "tel_fixo")]
        public string TelFixo { get; set; }

        [DataMember(Name = "tel_celular")]
        public string TelCelular { get; set; }

        [DataMember(Name = "is_receber_publicidade")]
        public bool IsReceberPublicidade { get; set; }

        [DataMember(Name = "status")]
        public Int16 Status { get; set; }

        [DataMember(Name = "is_participar_clube")]
        public bool IsParticiparClube { get; set; }

        [DataMember(Name = "dispositivo")]
        public Int16 Dispositivo { get; set; }
    }
}
