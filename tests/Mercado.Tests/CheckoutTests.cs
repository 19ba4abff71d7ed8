/*
 * Carries a checkout from a fresh install to its end. Checkout signs the seeded user in, puts four
 * bags of rice in the cart and picks delivery or pickup by button name, which opens step 1
 * (personal data). Each AVANÇAR then moves one step, through the date or store, payment and the
 * summary. Entrega fills the schedule step for a delivery. Dates come from DateTime.Today, so the
 * chosen days and card expiry dates are worked out on each run rather than fixed.
 */
using System;
using Xunit;

namespace Mercado.Tests
{
    /// <summary>
    /// A checkout as Ana (seeded, address in Recife: fee R$ 7,90) makes it: 4 rice bags of R$ 22,90 = R$ 91,60.
    /// </summary>
    public class CheckoutTests
    {
        /// <summary>
        /// modo is the cart's choice button, Entrega_Button or Retirada_Button. The product dialog
        /// opens at 1 and is raised three times by +, which puts 4 bags in the cart: 4 × R$ 22,90 =
        /// R$ 91,60.
        /// </summary>
        static Aplicativo Checkout(string modo)
        {
            var app = new Aplicativo();
            app.PassarApresentacao();
            app.Executar("menu");
            // The sign-in sheet the home asked for shows once the menu is drawn (see host notes); else through "Meus dados".
            app.Executar(app.Executar("answer Aceito").Contains("SHEET") ? "answer ENTRAR" : "tap Meus dados");
            foreach (var c in new[] { "type Email_Entry ana@exemplo.com.br", "type Senha_Entry 123456", "tap Entrar",
                "tap Início", "tap Arroz Branco Tipo 1 5 kg", "answer Aceito", "tap +", "tap +", "tap +", "tap Adicionar", "tap Carrinho", "tap Continuar", "tap " + modo })
                app.Executar(c);
            return app;
        }

        /// <summary>Step 2 of a delivery on the next Monday (a delivery day), up to step 3.</summary>
        static void Entrega(Aplicativo app)
        {
            // The days ahead are (Monday − today + 7) % 7 + 7, so always 7 to 13. On a Wednesday
            // (3), (1 − 3 + 7) % 7 = 5, plus 7 gives 12. On a Monday it is 0 + 7 = 7, so never
            // today.
            var segunda = DateTime.Today.AddDays(((int)DayOfWeek.Monday - (int)DateTime.Today.DayOfWeek + 7) % 7 + 7);
            app.Executar("tap AVANÇAR");
            // The date command takes an ISO date; the schedule is set between the two AVANÇAR
            // taps, which leave step 1 and then step 2.
            app.Executar($"date DataAgendamento_DatePicker {segunda:yyyy-MM-dd}");
            app.Executar("tap AVANÇAR");
        }

        [Fact]
        public void DadosPessoais_VemDaPessoaComMascarasEUmCampoVazioPara()
        {
            using var app = Checkout("Entrega_Button");
            Assert.Contains("Entry Cpf_Entry \"529.982.247-25\"", app.Tela);
            Assert.Contains("Entry TelCelular_Entry \"(81) 98888-7777\"", app.Tela);
            // Eleven digits typed raw come back with the mobile mask, (81) 99999-0000.
            Assert.Contains("Entry TelCelular_Entry \"(81) 99999-0000\"", app.Executar("type TelCelular_Entry 81999990000"));
            // A type command with no text empties the field, and AVANÇAR then stops on the alert
            // that names the field.
            app.Executar("type NomeCompleto_Entry");
            Assert.Contains("ALERT \"Atenção\" \"Campo NOME COMPLETO em branco.\"", app.Executar("tap AVANÇAR"));
            app.Executar("type NomeCompleto_Entry Ana Souza");
            // Past step 1, a delivery shows the seeded address, Rua da Aurora, 325.
            Assert.Contains("LogradouroNumero_label \"Rua da Aurora, 325\"", app.Executar("tap AVANÇAR"));
            Assert.Empty(app.Erros);
        }

        [Fact]
        public void Entrega_HorariosDoDiaEDomingoSemNenhum_RetiradaComEnderecoEHoraDaLoja()
        {
            using (var app = Checkout("Entrega_Button"))
            {
                app.Executar("tap AVANÇAR");
                // Adds 7 − weekday, so the result is always a Sunday 1 to 7 days ahead: from a
                // Sunday (0) it adds 7, from a Saturday (6) it adds 1. The day after it is the
                // Monday checked below.
                var domingo = DateTime.Today.AddDays(7 - (int)DateTime.Today.DayOfWeek);
                Assert.Contains("Não há horários disponíveis nesta data.", app.Executar($"date DataAgendamento_DatePicker {domingo:yyyy-MM-dd}"));
                var tela = app.Executar($"date DataAgendamento_DatePicker {domingo.AddDays(1):yyyy-MM-dd}");
                // A Monday gives slots, the morning and evening ones among them, where the Sunday
                // gave none.
                Assert.Contains("\"Das 08:00 às 12:00\"", tela);
                Assert.Contains("\"Das 18:00 às 21:00\"", tela);
            }
            using (var app = Checkout("Retirada_Button"))
            {
                var tela = app.Executar("tap AVANÇAR");
                // Pickup shows the store's address, number 1200, with the pickup notice, not the
                // home address at number 325.
                Assert.Contains("LogradouroNumero_label \"Rua da Aurora, 1200\"", tela);
                Assert.Contains("Sua compra estará disponível para retirada", tela);
                Assert.DoesNotContain("Amanhão", tela);
                // The address grid opens a list to choose from; picking row 1 replaces the address
                // shown.
                app.Executar("tap MeusEnderecos_Grid");
                Assert.Contains("LogradouroNumero_label \"Rua do Amparo, 85\"", app.Executar("row Enderecos_ListView 1"));
            }
        }

        [Fact]
        public void PagamentoNaEntrega_CupomEDinheiroComTrocoMenosODesconto()
        {
            using var app = Checkout("Entrega_Button");
            Entrega(app);
            app.Executar("type Cupom_Voucher_Entry VERAO2020");
            // The expired code is refused with its message; the valid one shows its 10%
            // description and stays applied for the rest of the test.
            Assert.Contains("\"A data de validade do cupom expirou\"", app.Executar("tap VERIFICAR"));
            app.Executar("type Cupom_Voucher_Entry BEMVINDO10");
            Assert.Contains("\"Desconto de 10% no total da sua compra!\"", app.Executar("tap VERIFICAR"));
            // 91,60 + 7,90 - 9,16 = 90,34: R$ 95,00 is enough: the change is checked against the total less the coupon, not 99,50.
            Assert.Contains("Total_Dialog_label \"R$ 90,34\"", app.Executar("row FormaPagamento_ListView 0"));
            // The amount is typed as cents, so 9500 is R$ 95,00, and 95,00 − 90,34 gives the R$
            // 4,66 change checked in the summary.
            app.Executar("type ValorPagar_Entry 9500");
            app.Executar("tap OK");
            var resumo = app.Executar("tap AVANÇAR");
            Assert.Contains("Troco_resumo_label \"R$ 4,66\"", resumo);
            Assert.Contains("Total_label \"R$ 90,34\"", resumo);
        }

        [Fact]
        public void Resumo_CasoFalteConcluiComentarioEPedidoEmMeusPedidos()
        {
            using var app = Checkout("Retirada_Button");
            // The first AVANÇAR leaves personal data and the second leaves the pickup step,
            // reaching payment, where row 1 is picked.
            app.Executar("tap AVANÇAR");
            app.Executar("tap AVANÇAR");
            app.Executar("row FormaPagamento_ListView 1");
            // AVANÇAR from payment first asks what to do about a missing product; the two answers
            // are joined, with two spaces, into the text the summary shows.
            Assert.Contains("SHEET \"SE NÃO TIVER ALGUM PRODUTO?\"", app.Executar("tap AVANÇAR"));
            app.Executar("answer Substituir por um produto parecido");
            Assert.Contains("\"Substituir por um produto parecido  Da mesma marca\"", app.Executar("answer Da mesma marca"));
            app.Executar("tap CONCLUIR PEDIDO");
            // Confirming shows the thanks with the branch's name; the comment box then takes text
            // and thanks the user for it.
            Assert.Contains("\"O Mercado Modelo Boa Vista agradece a sua preferência!\"", app.Executar("answer CONFIRMAR PEDIDO"));
            app.Executar("type ComentarioPedidoRealizado_Entry Tudo certo");
            Assert.Contains("\"Obrigado pelo seu comentário!\"", app.Executar("tap ENVIAR COMENTÁRIO"));
            app.Executar("menu");
            // The new order heads Meus pedidos as number 1003.
            Assert.Contains("[0] \"1003\"", app.Executar("tap Meus pedidos"));
            Assert.Empty(app.Erros);
        }

        [Fact]
        public void PagamentoOnline_RecusadoAprovadoEVencidoNoAno()
        {
            using var app = Checkout("Entrega_Button");
            Entrega(app);
            app.Executar("tap PAGAR AGORA ONLINE");
            app.Executar("tap AVANÇAR");
            app.Executar("answer Não substituir");
            app.Executar("tap CONCLUIR PEDIDO");
            // Confirming with online payment opens the card form, which the next commands fill
            // field by field.
            app.Executar("answer CONFIRMAR E IR PARA PAGAMENTO");
            foreach (var c in new[] { "type NumeroCartao_Entry 4111111111111112", "type NomeTitularCartao_Entry Ana Souza", "type CodigoSeguranca_Entry 123" })
                app.Executar(c);
            // In January the month before is December of last year, so the expired-card check runs
            // only from February on, on a month already past this year.
            if (DateTime.Today.Month > 1)   // a month already past this year
                Assert.Contains("\"Validade do cartão está vencida!\"", app.Executar($"type DataValidadeCartao_Entry {DateTime.Today.AddMonths(-1):MMyy}"));
            // December two years ahead in MMyy form: 12 followed by that year's two digits.
            app.Executar($"type DataValidadeCartao_Entry 12{DateTime.Today.AddYears(2):yy}");
            // The first card number is refused; with only the number changed, the same form is
            // approved and the order is confirmed.
            Assert.Contains("\"Pagamento não aprovado.", app.Executar("tap PAGAR"));
            app.Executar("type NumeroCartao_Entry 4111111111111111");
            Assert.Contains("agradece a sua preferência!", app.Executar("tap PAGAR"));
        }

        [Fact]
        public void CupomRetirado_NaoDeixaDescontoNemFreteZerado()
        {
            using var app = Checkout("Entrega_Button");
            Entrega(app);
            // FRETEGRATIS makes the fee free, so the total is the goods alone, R$ 91,60; payment
            // row 1 and the missing-product answer lead to the summary.
            app.Executar("type Cupom_Voucher_Entry FRETEGRATIS");
            app.Executar("tap VERIFICAR");
            app.Executar("row FormaPagamento_ListView 1");
            app.Executar("tap AVANÇAR");
            var resumo = app.Executar("answer Ligar para mim");
            Assert.Contains("TaxaEntrega_valor_Label \"Grátis!\"", resumo);
            Assert.Contains("Total_label \"R$ 91,60\"", resumo);
            app.Executar("tap Yes_64x.png");   // back to the first step (the done steps' icons), then to payment
            // Two AVANÇAR taps from the first step reach payment again.
            app.Executar("tap AVANÇAR");
            app.Executar("tap AVANÇAR");
            // Clearing the coupon field and going on drops the coupon: the fee is back to R$ 7,90,
            // the total is 91,60 + 7,90 = R$ 99,50, and the voucher row is gone.
            app.Executar("type Cupom_Voucher_Entry");
            resumo = app.Executar("tap AVANÇAR");
            Assert.Contains("TaxaEntrega_valor_Label \"R$ 7,90\"", resumo);
            Assert.Contains("Total_label \"R$ 99,50\"", resumo);
            Assert.DoesNotContain("Vouche_Resumo_Grid", resumo);
        }
    }
}
