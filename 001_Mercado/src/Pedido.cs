/*
 * Order summary data: number, date, item count and a boolean status.
 */
using System;

namespace Mercado
{
    class Pedido
    {
        public long NumeroPedido { get; set; }
        public DateTime Data { get; set; }
        public int QtdItens { get; set; }
        public bool Status { get; set; }
    }
}
