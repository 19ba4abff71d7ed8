/*
 * Tree-shaped message option: SupItens nests further options of the same type and is null when
 * unset.
 */
using System.Collections.Generic;

namespace Mercado
{
    public class EntidadeMensagemCasoFalteProduto
    {
        public short Id { get; set; }
        public string Mensagem { get; set; }
        public string Complemento { get; set; }
        public List<EntidadeMensagemCasoFalteProduto> SupItens { get; set; }
    }
}
