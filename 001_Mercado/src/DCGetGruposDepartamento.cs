/*
 * Request data contract naming a company, a branch and a department, plus an integer return
 * quantity, all sent under snake_case keys.
 */
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCGetGruposDepartamento
    {
        [DataMember(Name = "cod_empresa")]
        public int CodEmpresa { get; set; }

        [DataMember(Name = "cod_filial")]
        public int CodFilial { get; set; }

        [DataMember(Name = "cod_departamento")]
        public int CodDepartamento { get; set; }

        [DataMember(Name = "qtd_retorno")]
        public int QtdRetorno { get; set; }
    }
}
