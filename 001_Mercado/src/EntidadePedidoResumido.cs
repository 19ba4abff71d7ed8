/*
 * Order summary row; it stores StatusPedido as Int16 and carries a display name and Xamarin.Forms
 * color for that status.
 */
using System;

namespace Mercado
{
    public class EntidadePedidoResumido
    {
        public int IdPedido { get; set; }
        public string DataPedido { get; set; }
        public Int16 StatusPedido { get; set; }
        public string TotalPedido { get; set; }
        public bool IsRetirarLoja { get; set; }
        public string NomeStatusPedido { get; set; }
        public Xamarin.Forms.Color CorStatusPedido { get; set; }
    }
}
