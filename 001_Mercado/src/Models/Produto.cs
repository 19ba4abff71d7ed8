/*
 * Models a store product in a cart, picking a unit price from regular, club or wholesale prices
 * and multiplying it by the quantity. For items sold by gram, Qtd is in grams and prices are per
 * kilogram. Callers must run StartValues, through the constructor, before any price math, because
 * gram pricing divides by QtdInicial. Formatting members turn quantity, stock and wholesale
 * threshold into display text, and the club check reads the shared Storage.IsUsuarioParticipaClube
 * flag.
 */
using Mercado;
using System;

namespace Mercado.Models
{
    class Produto
    {
        public long Id { get; set; }
        public long IdProdEmpresa { get; set; }
        public long IdProdutoGenerico { get; set; }
        public string UrlFoto { get; set; }
        public string NomeProduto { get; set; }
        public string Descricao { get; set; }

        public decimal Preco { get; set; }
        public string PrecoAntigo { get; set; }
        public decimal PrecoClube { get; set; } = 0;
        public decimal PrecoAtacado { get; set; } = 0;        
        public decimal PrecoTotal { get; set; }
       
        public int Qtd { get; set; }
        public int QtdInicial { get; set; }
        public int Qtd_Anterior { get; set; }
        public string UnMedida { get; set; }
        public string UnidadeRelativoAoPreco => UnMedida;
        public int GramagemPadrao { get; set; }
        public int QuantPorCliente { get; set; }
        
        public decimal Estoque { get; set; }
        public decimal QuantidadeAtacado { get; set; }
        public bool IsFavorito { get; set; }
        public bool IsOferta { get; set; }
        public bool IsExclusivo { get; set; }
        public bool IsAtacado { get; set; }
        public bool IsOfertaEspecial { get; set; }
        public int PorcentagemDesconto { get; set; }
        public bool IsClube { get; set; }

        public bool IsObs { get; set; }
        public string Obs { get; set; }

        /// <summary>
        /// Grams per kilogram, used to turn per-kg prices into gram prices.
        /// </summary>
        private const decimal KilogramaDefault = 1000.000m;

        public Produto(string _unMedida, int _qtd, int _QtdInicial, bool isObs)
        {
            this.StartValues(_unMedida, _qtd, _QtdInicial, isObs);
        }

        public void StartValues(string _unMedida, int _qtd, int _QtdInicial, bool isObs)
        {
            this.IsObs = isObs;

            this.Qtd_Anterior = _qtd;
            this.Qtd = _qtd;

            this.UnMedida = _unMedida;
            // Only gram items keep the given step; every other unit uses 1, so the unit math
            // becomes Qtd * price.
            if (_unMedida == "g")
                this.QtdInicial = _QtdInicial;
            else
                this.QtdInicial = 1;
        }

        /// <summary>
        /// Reading this also rewrites PrecoTotal as a side effect.
        /// </summary>
        public decimal QtdxPreco
        {
            get
            {
                CalculaPrecoTotal();
                return PrecoTotal;
            }
        }

        /// <summary>
        /// Wholesale price wins over club price when both apply.
        /// </summary>
        public decimal PrecoCompra
        {
            get
            {
                if (IsPrecoCompraAtacado())
                    return PrecoAtacado;
                else if (IsPrecoCompraClube())
                    return PrecoClube;

                return Preco;
            }
        }

        private bool IsPrecoCompraClube()
        {
            return IsClube && PrecoClube > 0 && Storage.IsUsuarioParticipaClube;
        }

        /// <summary>
        /// For non-"UN" units QuantidadeAtacado is in kilograms and Qtd in grams, so the threshold
        /// is scaled by 1000: QuantidadeAtacado 2 needs Qtd of at least 2000.
        /// </summary>
        public bool IsPrecoCompraAtacado()
        {
            if (IsAtacado && PrecoAtacado > 0)
            {
                if (IsUnidade())
                {
                    if (Qtd >= QuantidadeAtacado)
                        return true;
                }
                else
                {
                    if (Qtd >= (QuantidadeAtacado * 1000))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// UnMedida must not be null here, because ToUpper is called on it.
        /// </summary>
        private bool IsUnidade()
        {
            return UnMedida.ToUpper() == "UN";
        }

        public void CalculaPrecoTotal()
        {
            CalculaPrecoTotalPelaQuantidade(PrecoCompra);
        }

        /// <summary>
        /// For grams the result equals preco * Qtd / 1000; both branches compute the price of one
        /// QtdInicial portion. Example: preco 20, QtdInicial 250, Qtd 500 gives p = 2, subto = 20 /
        /// 4 = 5, total 10. A QtdInicial of 0 makes the decimal division throw.
        /// </summary>
        public void CalculaPrecoTotalPelaQuantidade(decimal preco)
        {
            if (this.UnMedida == "g")
            {
                decimal p = ((decimal)this.Qtd / (decimal)QtdInicial);

                decimal subto;

                if ((decimal)QtdInicial < KilogramaDefault)
                    subto = preco / (KilogramaDefault / (decimal)this.QtdInicial);
                else
                    subto = preco * ((decimal)QtdInicial / KilogramaDefault);

                PrecoTotal = p * subto;

            }
            else
            {
                PrecoTotal = ((decimal)this.Qtd * preco);
            }
        }

        /// <summary>
        /// Same math as CalculaPrecoTotalPelaQuantidade, but returns the total without touching
        /// PrecoTotal, so other prices can be compared.
        /// </summary>
        public decimal GetCalculaPrecoTotalPelaQuantidade(decimal preco)
        {
            decimal precoTotal;

            if (this.UnMedida == "g")
            {
                decimal p = ((decimal)this.Qtd / (decimal)QtdInicial);

                decimal subto;

                if ((decimal)QtdInicial < KilogramaDefault)
                    subto = preco / (KilogramaDefault / (decimal)this.QtdInicial);
                else
                    subto = preco * ((decimal)QtdInicial / KilogramaDefault);

                precoTotal = p * subto;

            }
            else
            {
                precoTotal = ((decimal)this.Qtd * preco);
            }

            return precoTotal;
        }

        public string QuantidadeAtacadoFormatada
        {
            get
            {
                if (IsAtacado)
                {
                    if (this.UnMedida == "g")
                        return ((int)(QuantidadeAtacado * 1000) + "g");
                    else
                        return ((int)QuantidadeAtacado + "un");
                }
                return string.Empty;
            }
        }

        public string QtdFormated
        {
            get
            {
                if (this.UnMedida == "g")
                {
                    // From 1000 grams up, shows three decimals with a dot forced over any culture
                    // comma: Qtd 1250 gives "1.250g".
                    if (this.Qtd < 1000)
                        return Qtd.ToString() + UnMedida;
                    else
                        return ((decimal)Qtd / 1000).ToString("F3").Replace(",", ".") + UnMedida;
                }

                return Qtd.ToString() + UnMedida;
            }
        }

        public string EstoqueFormated
        {
            get
            {
                if (this.UnMedida == "g")
                {
                    // Estoque is in kilograms: 0.75 shows "750g", and 1.5 shows "1,500Kg" with a
                    // comma.
                    if (Estoque <= 0.999m)
                        return Decimal.ToInt64(Estoque * 1000).ToString() + UnMedida;
                    else
                        return Estoque.ToString("F3").Replace(".", ",") + "Kg";
                }

                return Decimal.ToInt64(Estoque).ToString() + UnMedida;                
            }

        }

        public decimal GetQtd()
        {
            // Gram quantities come back in kilograms, so 500 grams returns 0.5.
            if (this.UnMedida == "g")
                return (decimal)this.Qtd / 1000;

            return this.Qtd;
        }

        public decimal GetPrecoAntigo()
        {
            if (PrecoAntigo == null || PrecoAntigo == "")
                return this.Preco;

            // Strips spaces and "R$" before parsing, so "R$ 9,90" needs a culture that reads the
            // comma as decimal.
            return System.Convert.ToDecimal(PrecoAntigo.Replace(" ", "").Replace("R$", "").Trim());
        }

        /// <summary>
        /// Savings are the total at regular price minus the total at club price for the current
        /// Qtd, under the same conditions as IsPrecoCompraClube; otherwise 0.
        /// </summary>
        public decimal GetValorEconomiaClube()
        {
            if (Storage.IsUsuarioParticipaClube && IsClube && PrecoClube > 0)
            {
                return GetCalculaPrecoTotalPelaQuantidade(Preco) - GetCalculaPrecoTotalPelaQuantidade(PrecoClube);
            }

            return 0;
        }
    }
}
