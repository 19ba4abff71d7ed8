/*
 * Card payment data for an order, plus a method that returns an encrypted copy of the card fields.
 */
using System;

namespace Mercado
{
    public class EntidadeDadosCartaoCredito
    {
        public int CodEmpresa { get; set; }

        public int CodPedido { get; set; }

        public int CodCliente { get; set; }

        public decimal TotalLiquido { get; set; }

        public int CodOperadora { get; set; }

        public string NumeroCartao { get; set; }

        public string NomeCartao { get; set; }

        public string ValidadeCartao { get; set; }

        public string CV { get; set; }

        public string Parcelamento { get; set; }

        public int CodEnderecoCobranca { get; set; }

        /// <summary>
        /// Builds a new instance that holds only the three encrypted fields, so CV, the codes, the
        /// totals and the installments stay at their defaults. ValidadeCartao must not be null
        /// because Replace is called on it directly; slashes are removed before encryption, so
        /// 12/30 is encrypted as 1230.
        /// </summary>
        public EntidadeDadosCartaoCredito GetDadosCartaoCriptografado()
        {
            return new EntidadeDadosCartaoCredito
            {
                NumeroCartao = CriptofrafarDadosCartao(NumeroCartao),
                NomeCartao = CriptofrafarDadosCartao(NomeCartao),
                ValidadeCartao = CriptofrafarDadosCartao(ValidadeCartao.Replace("/","")),
            };
        }

        /// <summary>
        /// A null result from the encryption is turned into an empty string.
        /// </summary>
        string CriptofrafarDadosCartao(String texto)
        {
            return Criptografia.Criptografar(texto)?? "";
        }
    }
}
