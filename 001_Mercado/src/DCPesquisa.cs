/*
 * Search request contract with a company code, the search term text and an Int16 platform code.
 */
using System;
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCPesquisa
    {
        [DataMember(Name = "cod_empresa")]
        public int CodEmpresa { get; set; }

        [DataMember(Name = "termo_pesquisa")]
        public string TermoPesquisa { get; set; }

        [DataMember(Name = "plataforma")]
        public Int16 Plataforma { get; set; }
    }
}
