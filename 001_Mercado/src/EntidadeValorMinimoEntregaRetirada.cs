/*
 * Minimum-order and service-availability settings read from a JSON reply, plus computed Portuguese
 * captions for display. FromJson builds the object; the Mensagem property then assembles the full
 * caption from the two Permite flags and the decimal amounts, using the smaller Mensagem*
 * properties as building blocks. The computed members only read stored properties, so they reflect
 * whatever was deserialized or set last.
 */
using System;
using System.Collections.Generic;

namespace Mercado
{
    public class EntidadeValorMinimoEntregaRetirada
    {
        public Int16 Situacao { get; set; }
        public decimal ValorMinEntrega { get; set; }
        public decimal ValorMinRetirada { get; set; }
        public bool PermiteRetirada { get; set; }
        public bool PermiteEntrega { get; set; }
        public decimal TaxaConvenienciaRetirada { get; set; }

        
        public List<EntidadeEndereco> Enderecos { get; set; }
        public List<EntidadeValorMinimiCompraCidadeEntrega> ValoresMinimiCompraCidadeEntrega { get; set; }

        /// <summary>
        /// Reads the reply of Empresa.svc/getValorMinimoEntregaRetiradaCidadesAsync ({"result": ...}); null when it cannot be read.
        /// </summary>
        public static EntidadeValorMinimoEntregaRetirada FromJson(string json)
        {
            // JsonManager unwraps the "result" member; the as-cast turns an object of any other
            // type into null instead of throwing.
            return JsonManager.DeserializeObject<EntidadeValorMinimoEntregaRetirada>(json, "result") as EntidadeValorMinimoEntregaRetirada;
        }

        #region Propriedades calculadas

        public string MensagemPermiteEntrega
        {
            get
            {
                if (PermiteEntrega == false)
                {
                    return "NÃO ENTREGAMOS EM DOMICÍLIO";
                }
                return "ENTREGAMOS EM DOMICÍLIO";
            }
        }
        public String MensagemPermiteRetirada
        {
            get
            {
                if (PermiteRetirada == false)
                {
                    return "NÃO REALIZAMOS RETIRADA EM LOJA";
                }
                return "REALIZAMOS RETIRADA EM LOJA";
            }
        }
        public String MensagemValorMinimoEntrega
        {
            get
            {
                // "N" gives two decimals with group separators from the current culture, so 50
                // shows as 50.00 or 50,00.
                return $"Com valor mínimo de R$ {ValorMinEntrega.ToString("N")}";
            }
        }
        public String MensagemValorMinimoRetirada
        {
            get
            {
                return $"Com valor mínimo de R$ {ValorMinRetirada.ToString("N")}";
            }
        }
        public String MensagemValorTaxaConvenienciaRetirada
        {
            get
            {
                return $"Taxa de conveniência R$ {TaxaConvenienciaRetirada.ToString("N")}";
            }
        }

        public String MensagemSemEntregaRetirada
        {
            get
            {
                return "No momento não estamos realizando\nENTREGAS EM DOMICÍLIO e nem RETIRADA EM LOJA.\n\nPor favor, tente novamente mais tarde.";
            }
        }

        /// <summary>
        /// True only when delivery and pickup are both disabled; it selects the single fallback
        /// text in Mensagem.
        /// </summary>
        private bool IsSemEntregaRetirada()
        {
            return PermiteEntrega == false && PermiteRetirada == false;
        }

        public string TituloMensagem
        {
            get {
                return "Valor mínimo de compra";
            }
        }
        /// <summary>
        /// Builds either the fallback text alone or the delivery block, a blank line, then the
        /// pickup block; with delivery on at minimum 30 and pickup off it yields "ENTREGAMOS EM
        /// DOMICÍLIO\nCom valor mínimo de R$ 30.00\n\nNÃO REALIZAMOS RETIRADA EM LOJA".
        /// </summary>
        public string Mensagem
        {
            get
            {
                string retorno = "";
                if (IsSemEntregaRetirada())
                {
                    retorno = MensagemSemEntregaRetirada;
                }
                else
                {
                    retorno += MensagemPermiteEntrega;
                    // The minimum is appended only for an offered service; a disabled one shows
                    // just its negative heading.
                    if (PermiteEntrega)
                    {
                        retorno += $"\n{MensagemValorMinimoEntrega}";
                    }
                    retorno += "\n\n";

                    retorno += MensagemPermiteRetirada;
                    // Pickup also appends the convenience fee line, which appears even when
                    // TaxaConvenienciaRetirada is 0.
                    if (PermiteRetirada)
                    {
                        retorno += $"\n{MensagemValorMinimoRetirada}";
                        retorno += $"\n{MensagemValorTaxaConvenienciaRetirada}";
                    }
                    
                }
                return retorno;
            }
        }
        #endregion

    }
}
