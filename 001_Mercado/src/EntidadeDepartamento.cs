/*
 * Department model with offer and default flags, plus a lookup that finds the offer entry for a
 * department name in a list.
 */
using System.Collections.Generic;

namespace Mercado
{
    public class EntidadeDepartamento
    {
        public int CodDepartamento { get; set; }

        public string NomeDepartamento { get; set; }

        public int CodOferta { get; set; } = 0;

        public bool IsOferta { get; set; } = false;

        public bool IsDepartamentoDefault { get; set; } = false;

        /// <summary>
        /// Reads none of its own instance's state. Returns the first entry whose name matches
        /// exactly (case-sensitive) and whose IsOferta is true, or null when the list is null or
        /// nothing matches.
        /// </summary>
        public EntidadeDepartamento GetEntidadeDepartamentoIsOferta(List<EntidadeDepartamento> departamentos, string nomedepartamento)
        {
            if (departamentos != null)
            {
                foreach (var departamento in departamentos)
                {
                    if (departamento.NomeDepartamento == nomedepartamento && departamento.IsOferta == true)
                        return departamento;
                }
            }


            return null;
        }
    }
}
