/*
 * Product group record; the four boolean flags are independent, so one group can set several at
 * once.
 */
namespace Mercado
{
    public class EntidadeGrupo
    {
        public int CodGrupo { get; set; }
        public string NomeGrupo { get; set; }
        public bool IsOferta { get; set; }
        public bool IsOfertaExclusica { get; set; }
        public bool IsOfertaClube { get; set; }
        public bool IsOfertaAtacado { get; set; }
    }
}
