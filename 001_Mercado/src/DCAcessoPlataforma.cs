/*
 * Data contract tying a company, a user and a platform code together; each property is serialized
 * under its DataMember name.
 */
using System;
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCAcessoPlataforma
    {
        [DataMember(Name = "id_empresa")]
        public int IdEmpresa { get; set; }

        [DataMember(Name = "id_usuario")]
        public int IdUsuario { get; set; }

        [DataMember(Name = "id_plataforma")]
        public Int16 IdPlataforma { get; set; }
    }
}
