/*
 * Card operator reply: an approval flag and the reason text.
 */
using System;

namespace Mercado
{
    public class EntidadeRetornoOperadoraCartao
    {
        public bool IsAprovado { get; set; }
        public String Motivo { get; set; }
    }
}
