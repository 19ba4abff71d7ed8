/*
 * Cart line item that stores raw decimal prices next to preformatted text and derives which price
 * applies. Preco and PrecoExibidoFormatado share IsPrecoClube, which also reads the global
 * Storage.IsUsuarioParticipaClube, so the same item yields different prices depending on that
 * flag.
 */
using System;

namespace Mercado
{
    public class EntidadeProdutoCarrinho
    {
        public int IdProdPed { get; set; }
        public Int64 IdProdutoEmpresa { get; set; }
        public int IdProdutoGenerico { get; set; }
        public string NomeProduto { get; set; }
        public string DescricaoProduto { get; set; }
        public decimal PrecoProduto { get; set; }
        public string PrecoExibido { get; set; }
        public bool IsClube { get; set; }
        public bool IsExclusivo { get; set; }
        public decimal PrecoClube { get; set; }
        public decimal PrecoAtacado { get; set; }
        public string PrecoRiscado { get; set; }
        public decimal Quantidade { get; set; }
        public decimal QuantidadeAtacado { get; set; }
        public decimal GramagemPadrao { get; set; }
        public decimal QuantPorCliente { get; set; }
        public string Qtd { get; set; }
        public string Total { get; set; }
        public decimal Estoque { get; set; }
        /// <summary>
        /// Row background: LightGray when Estoque is zero or negative, White for any positive
        /// stock.
        /// </summary>
        public System.Drawing.Color CorFundoEstoque
        {
            get
            {
                if (this.Estoque <= 0)
                {
                    return System.Drawing.Color.LightGray;
                }
                else
                {
                    return System.Drawing.Color.White;
                }
            }
        }
        public bool IsOferta { get; set; }

        public bool IsAtacado { get; set; }

        public string UrlImagem { get; set; }

        /// <summary>
        /// In the club case PrecoClube is formatted with "N", so 12.5 becomes "R$ 12.50" with
        /// separators from the current culture; otherwise the stored PrecoExibido text is returned
        /// unchanged.
        /// </summary>
        public string PrecoExibidoFormatado
        {
            get
            {
                if (IsPrecoClube())
                {
                    return $"R$ {PrecoClube.ToString("N")}";
                }
                return PrecoExibido;
            }
        }

        /// <summary>
        /// Numeric counterpart of PrecoExibidoFormatado: PrecoClube when the club rule holds, else
        /// PrecoProduto, so the two always pick the same price.
        /// </summary>
        public decimal Preco
        {
            get
            {
                if (IsPrecoClube())
                {
                    return PrecoClube;
                }
                return PrecoProduto;
            }
        }
        /// <summary>
        /// True only when the item is marked club, has a positive club price and the global flag is
        /// set; a club item with PrecoClube 0 falls back to the normal price.
        /// </summary>
        private bool IsPrecoClube()
        {
            return (IsClube == true && PrecoClube > 0 && Storage.IsUsuarioParticipaClube == true);
        }

        public int TipoUnidade { get; set; }
        public string  Observacao { get; set; }
    }


}
