/*
 * Delivery fee record: a fee type code, the amount, and whether an exemption rule applies, with
 * its title and message.
 */
using System;

namespace Mercado
{
    public class EntidadeTaxaEntrega
    {
        #region Propriedades
        public Int16 TipoTaxaEntrega { get; set; }
        public decimal TaxaEntrega { get; set; }
        public bool IsRegraIsentaTaxaEntrega { get; set; }
        public string Ttitulo_IsentaTaxaEntrega { get; set; }

        public string Mensagem_IsentaTaxaEntrega { get; set; }
            #endregion
    }
}
