/*
 * Card operator record that groups display messages and EntidadeFormaPagamento entries under one
 * IdOperadoraCartao; both lists stay null unless assigned.
 */
using System.Collections.Generic;

namespace Mercado
{
    public class EntidadeFormaPagamentoOnline
    {
        public int IdOperadoraCartao { get; set; }
        public string Nome { get; set; }
        public string UrlBandera { get; set; }
        public bool IsPagarAgora { get; set; }
        public List<EntidadeMensagem> Mensagens { get; set; }
        public List<EntidadeFormaPagamento> formasPagamento { get; set; }
    }
}
