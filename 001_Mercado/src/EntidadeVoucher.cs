/*
 * Voucher record holding both a percentage and a fixed discount, a pickup minimum, an expiry and a
 * short-typed Tipo.
 */
using System;

namespace Mercado
{
    public class EntidadeVoucher
    {
        public int IdVoucher { get; set; }
        public int IdPessoaVoucher { get; set; }
        public Int16 Tipo { get; set; }
        public bool IsUltilizado { get; set; }
        public DateTime Vencimento { get; set; }
        public decimal ValorPercentualDesconto { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorMinimoRetirada { get; set; }
        public string Mensagem { get; set; }
    }
}
