/*
 * Product section with its department and group codes, a color kept as a string, the products it
 * contains and four independent boolean section flags.
 */
using System.Collections.Generic;

namespace Mercado
{
    public class EntidadeSecaoProdutos
    {
        public int CodDepartamento { get; set; }
        public string NomeDepartamento { get; set; }
        public int CodGrupo { get; set; }
        public int CodOfertaSecao { get; set; }
        public string NomeSecao { get; set; }
        public List<EntidadeProduto> Produtos { get; set; }
        public string CorSecao { get; set; }
        public bool SecaoIsOfertas { get; set; }
        public bool SecaoIsExclusivos { get; set; }
        public bool SecaoIsClube { get; set; }
        public bool SecaoIsAtacado { get; set; }
    }
}
