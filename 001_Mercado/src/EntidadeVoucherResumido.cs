/*
 * Voucher summary: id, a short-typed kind and its value.
 */
using System;

namespace Mercado
{
    public class EntidadeVoucherResumido
    {
        public int Id { get; set; }
        public Int16 Tipo { get; set; }
        public decimal ValorTipo { get; set; }
    }
}
