/*
 * Catalog product carrying its display price, the club and wholesale variants with the wholesale
 * quantity, stock, default weight and per-customer quantity.
 */
using System;

namespace Mercado
{
    public class EntidadeProduto
    {
        /// <summary>
        /// IdProdutoEmpresa is 64-bit while IdProdutoGenerico is 32-bit.
        /// </summary>
        public Int64 IdProdutoEmpresa { get; set; }
        public int IdProdutoGenerico { get; set; }
        public string NomeProduto { get; set; }
        /// <summary>
        /// PrecoRiscado is kept as text, whereas PrecoExibidoDecimal and the other prices are
        /// decimals.
        /// </summary>
        public string PrecoRiscado { get; set; }
        public decimal PrecoExibidoDecimal { get; set; }
        public decimal PrecoAtacado { get; set; }
        public decimal QuantidadeAtacado { get; set; }
        public string UrlImagem { get; set; }
        public bool IsOferta { get; set; }

        public bool IsExclusivo { get; set; }
        public decimal PrecoClube { get; set; }
        public bool IsAtacado { get; set; }
        public bool IsClube { get; set; }

        public int TipoUnidade { get; set; }

        public decimal Estoque { get; set; }

        public decimal GramagemPadrao { get; set; }

        public decimal QuantPorCliente { get; set; }
    }
}
