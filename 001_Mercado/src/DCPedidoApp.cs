/*
 * Data contract for an order placed from the app, carrying the customer, branch, delivery or
 * pickup choice, schedule, payment, voucher and totals. The non-nullable fields are value types,
 * so an unset one is sent as 0, false or the minimum date rather than being absent; the nullable
 * ones (payment form, exchange message, voucher fields) can carry null. Money values are decimal.
 */
using System;
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCPedidoApp
    {
        [DataMember(Name = "id_pedido")]
        public int IdPedido { get; set; }

        [DataMember(Name = "id_usuario")]
        public int IdUsuario { get; set; }

        [DataMember(Name = "nome_usuario")]
        public string NomeUsuario { get; set; }

        [DataMember(Name = "email_usuario")]
        public string EmailUsuario { get; set; }

        [DataMember(Name = "id_filial")]
        public int IdFilial { get; set; }

        [DataMember(Name = "observacao")]
        public string Observacao { get; set; }

        [DataMember(Name = "taxa_entrega")]
        public decimal TaxaEntrega { get; set; }

        [DataMember(Name = "data_entrega")]
        public DateTime DataEntrega { get; set; }

        /// <summary>
        /// Time of day for pickup, held as a TimeSpan separately from the DateTime in DataEntrega.
        /// </summary>
        [DataMember(Name = "hora_retirada")]
        public TimeSpan HoraRetirada { get; set; }

        [DataMember(Name = "id_hora_agendada")]
        public int IdHoraAgendada { get; set; }

        [DataMember(Name = "troco")]
        public decimal Troco { get; set; }

        /// <summary>
        /// Nullable, unlike IdOperadoraCartao, so an order can be sent with no payment form
        /// selected.
        /// </summary>
        [DataMember(Name = "id_forma_pagamento")]
        public int? IdformaPagamento { get; set; }

        [DataMember(Name = "id_operadora_cartao")]
        public int IdOperadoraCartao { get; set; }

        [DataMember(Name = "is_pagamento_pre_autorizado")]
        public bool IsPagamentoPreAutorizado { get; set; } = false;

        [DataMember(Name = "nome_forma_pagamento")]
        public string NomeFormaPagamento { get; set; }

        [DataMember(Name = "url_image_forma_pagamento")]
        public string UrlImageFormaPagamento { get; set; }

        [DataMember(Name = "is_retirar_loja")]
        public bool IsRetirarLoja { get; set; } = false;

        [DataMember(Name = "is_cpf_nota")]
        public bool IsCpfNota { get; set; } = false;

        [DataMember(Name = "id_endereco_cliente")]
        public int IdEnderecoCliente { get; set; }

        [DataMember(Name = "horario_agendado")]
        public string HorarioAgendado { get; set; }

        [DataMember(Name = "total")]
        public decimal Total { get; set; }

        [DataMember(Name = "tipo_dispositivo")]
        public Int16 TipoDispositivo { get; set; }

        /// <summary>
        /// This property is named exactly like its wire key instead of in PascalCase, so references
        /// must use id_mensagem_troca_produto as written.
        /// </summary>
        [DataMember(Name = "id_mensagem_troca_produto")]
        public Int16? id_mensagem_troca_produto { get; set; }

        /// <summary>
        /// All four voucher fields are nullable, so an order without a voucher carries null for
        /// each; the values TipoVoucher can take are not defined here.
        /// </summary>
        [DataMember(Name = "id_voucher")]
        public int? IdVoucher { get; set; }

        [DataMember(Name = "tipo_voucher")]
        public int? TipoVoucher { get; set; }

        [DataMember(Name = "valor_voucher")]
        public Decimal? ValorVoucher { get; set; }

        [DataMember(Name = "percentual_voucher")]
        public Decimal? PercentualVoucher { get; set; }



    }
}
