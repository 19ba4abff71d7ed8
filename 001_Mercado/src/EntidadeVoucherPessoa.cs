/*
 * A person's voucher with TipoDesconto and StatusVoucher values, both percentage and fixed
 * discount amounts, separate pickup and delivery minimums, and per-city delivery rules.
 */
using System;
using System.Collections.Generic;

namespace Mercado
{
    public class EntidadeVoucherPessoa
    {
        public int Id { get; set; }
        public bool IsUtilizado { get; set; }
        public DateTime DataVencimento { get; set; }
        public TipoDesconto TipoDesconto { get; set; }
        public decimal PercentualDesconto { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal ValorMinimoCompraRetirada { get; set; }
        public decimal ValorMinimoCompraEntrega { get; set; }
        public List<EntidadeVoucherCidadeEntrega> cidadesEntrega { get; set; }
        public StatusVoucher statusVoucher { get; set; }
    }
}
