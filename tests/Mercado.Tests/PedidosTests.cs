/*
 * Scripts the orders, notifications and push flows as the seeded customer, checking the rendered
 * list rows, alerts and page titles. `MeusPedidos` builds a logged-in app that already shows the
 * orders list and gives it to the caller, which disposes it. The orders list puts the newest order
 * first, so row 0 and row 1 refer to fixed seeded orders unless a test places a new one. Pushes
 * are simulated with "push" commands, and each is expected to open its target page on top of
 * whatever is showing.
 */
using Xunit;

namespace Mercado.Tests
{
    /// <summary>
    /// Meus pedidos, um pedido, cancelar, refazer, notificações e push, como Ana (semeada: pedidos 1001 entregue,
    /// 1002 cancelado; três notificações não lidas).
    /// </summary>
    public class PedidosTests
    {
        /// <summary>Ana entra pelo menu e chega a "Meus pedidos".</summary>
        static Aplicativo MeusPedidos()
        {
            // The new app is returned without being disposed, so every caller wraps it in `using`.
            var app = new Aplicativo();
            app.PassarApresentacao();
            app.Executar("menu");
            // The home's sign-in sheet, if still open, leads to the login page; else "Meus pedidos" does, for a guest.
            app.Executar(app.Executar("answer Aceito").Contains("SHEET") ? "answer ENTRAR" : "tap Meus pedidos");
            // Logs in from the login page, then opens "Meus pedidos" from the menu that the
            // welcome leaves open.
            foreach (var c in new[] { "type Email_Entry ana@exemplo.com.br", "type Senha_Entry 123456", "tap Entrar", "tap Meus pedidos" })
                app.Executar(c);
            return app;
        }

        [Fact]
        public void MeusPedidos_CadaSituacaoComSeuTexto_SemUsuarioOAviso()
        {
            using (var app = MeusPedidos())
            {
                Assert.Contains("[0] \"1002\" \"02/03/2025 16:05\" \"R$ 54,27\" \"Cancelado\"", app.Tela);
                // Refreshing reloads the list from the server, and the older delivered order stays
                // at row 1.
                Assert.Contains("[1] \"1001\" \"10/02/2025 10:30\" \"R$ 73,53\" \"Entregue\"", app.Executar("refresh Pedidos_ListView"));
            }
            // A second app that never logs in is used here to show what a visitor sees.
            using (var app = new Aplicativo())
            {
                app.PassarApresentacao();
                // A push for the orders page from a visitor shows the no-orders message instead of
                // failing.
                Assert.Contains("\"Ainda não foi realizado pedidos...\"", app.Executar("push Pagina=MeusPedidos"));
            }
        }

        [Fact]
        public void Pedido_ValoresEntregaItensEOMotivoDoCancelado()
        {
            // The `using` declaration disposes the app when the method ends.
            using var app = MeusPedidos();
            // Row 1 is the older, delivered order, which was a home delivery and therefore has a
            // delivery fee.
            var tela = app.Executar("row Pedidos_ListView 1");
            Assert.Contains("Situacao_label \"Entregue\"", tela);
            Assert.Contains("TaxaEntrega_label \"R$ 7,90\"", tela);
            Assert.Contains("ValorTotalGeral_label \"R$ 73,53\"", tela);
            Assert.Contains("IsRetirarLoja_label \"Entrega em domicílio\"", tela);
            Assert.Contains("[1] \"1500g\" \"Banana Prata\"", tela);
            Assert.Contains("\"REFAZER PEDIDO\"", tela);
            // A delivered order has no cancellation field at all.
            Assert.DoesNotContain("MotivoCancelamento", tela);
            app.Executar("back");
            // Row 0, the cancelled order, was a pickup, so its fee heading reads as a pickup fee.
            tela = app.Executar("row Pedidos_ListView 0");
            Assert.Contains("MotivoCancelamento_Valor_label \"Cancelado a pedido do cliente\"", tela);
            Assert.Contains("TaxaEntregaOuRetirada_Titulo_label \"Taxa de retirada\"", tela);
        }

        /// <summary>Refazer o 1002 enche o carrinho; fechado na loja, o pedido novo fica Pendente e só ele pode ser cancelado.</summary>
        [Fact]
        public void RefazerEFecharDeNovo_DepoisCancelarOPendenteComMotivoDeMaisDeDezLetras()
        {
            using var app = MeusPedidos();
            app.Executar("row Pedidos_ListView 0");
            // On a cancelled order the action button reorders. "Sim" puts its items in the cart.
            app.Executar("tap AcoesPedido_Button");
            Assert.Contains("Produtos adicionados ao carrinho.", app.Executar("answer Sim"));
            app.Executar("back");
            app.Executar("back");
            var tela = app.Executar("tap Carrinho");
            Assert.Contains("[0] \"2un\" \"Café Torrado e Moído 500 g\"", tela);
            Assert.Contains("[1] \"3un\" \"Chocolate ao Leite 90 g\"", tela);
            // Checks out the reordered cart as a store pickup, with the payment method at row 1
            // and no substitutions, then returns to the orders list from the home page.
            foreach (var c in new[] { "tap CONTINUAR", "tap Retirada_Button", "tap AVANÇAR", "tap AVANÇAR", "row FormaPagamento_ListView 1",
                "tap AVANÇAR", "answer Não substituir", "tap CONCLUIR PEDIDO", "answer CONFIRMAR PEDIDO", "tap VOLTAR AO INÍCIO", "menu", "tap Meus pedidos" })
                app.Executar(c);
            // The new order gets the next number, 1003, sits at row 0 as the newest, and starts as
            // pending.
            Assert.Matches("\\[0\\] \"1003\" .* \"Pendente\"", app.Tela);
            // Only a pending order offers cancelling on its action button.
            Assert.Contains("\"CANCELAR PEDIDO\"", app.Executar("row Pedidos_ListView 0"));
            app.Executar("tap AcoesPedido_Button");
            app.Executar("type MensageCancelamento_Entry Desisti");
            // "Desisti" is too short for the cancellation message and is refused before any
            // confirmation is asked for.
            Assert.Contains("Digite uma mensagem maior.", app.Executar("tap CONFIRMAR CANCELAMENTO"));
            app.Executar("type MensageCancelamento_Entry Comprei em outra loja");
            // A longer message passes and leads to a confirmation alert. The order is cancelled
            // only after "Sim".
            Assert.Contains("ALERT \"Cancelar pedido\"", app.Executar("tap CONFIRMAR CANCELAMENTO"));
            tela = app.Executar("answer Sim");
            Assert.StartsWith("== MeusPedidos_Page", tela);
            Assert.Matches("\\[0\\] \"1003\" .* \"Cancelado\"", tela);
            Assert.Contains("Seu pedido foi cancelado com sucesso.", tela);
            Assert.Empty(app.Erros);
        }

        [Fact]
        public void ProdutoDoPedido_FavoritoCompartilharEAdicionarAoCarrinho()
        {
            using var app = MeusPedidos();
            app.Executar("row Pedidos_ListView 1");
            // Tapping a product row of an order opens the product dialog for that product.
            Assert.Contains("NomeProduto_Dialog_Label \"Arroz Branco Tipo 1 5 kg\"", app.Executar("row Produtos_ListView 0"));
            Assert.Contains("adicionado com sucesso aos seus favoritos!", app.Executar("tap FavoritoProduto_Dialog_Image"));
            Assert.Contains("SHARE ", app.Executar("tap Compartilhar"));
            // The shared link identifies the product by both its product code and its
            // store-product code.
            Assert.Contains("/Produto?codProduto=101&codProdutoEmpresa=94000101", app.Tela);
            app.Executar("tap +");
            // Two taps on "+" raise the quantity from 1 to 3 before the product is added.
            app.Executar("tap +");
            Assert.Contains("TOAST ITEM ADICIONADO AO CARRINHO", app.Executar("tap Adicionar"));
            // Three backs close the dialog, the order page and the orders list, ending on the home
            // page.
            foreach (var c in new[] { "back", "back", "back" }) app.Executar(c);
            // 3 units reach the wholesale price (R$ 22,90) that the order's line carries.
            Assert.Contains("[0] \"3Un\" \"Arroz Branco Tipo 1 5 kg\"", app.Executar("tap Carrinho"));
            // 3 × R$ 22,90 = R$ 68,70, the line total at the wholesale price.
            Assert.Contains("\"R$ 68,70\"", app.Tela);
        }

        [Fact]
        public void Notificacoes_TocarMarcaComoLidaEOMenuContaAsNaoLidas()
        {
            using var app = MeusPedidos();
            // Back from the orders list to the home page, where "Notificações" is tapped.
            app.Executar("back");
            // The newest notification is at row 0 and the oldest at row 2.
            Assert.Contains("[2] \"Bem-vindo ao Mercado Modelo\"", app.Executar("tap Notificações"));
            var tela = app.Executar("row Notificacoes_ListView 0");
            Assert.Contains("ALERT \"Ofertas da semana\" \"Confira as ofertas de hortifruti e açougue.\"", tela);
            // The read time text is cut off after "Lida ", because it is the moment of the tap and
            // changes with every run.
            Assert.Contains("\"Criada 01/03/2025\" \"Lida ", tela);
            Assert.Contains("[1] \"Seu pedido 1001 foi entregue\" \"Obrigado por comprar conosco!\" \"Criada 10/02/2025\" \"Lida ",
                app.Executar("row Notificacoes_ListView 1"));
            app.Executar("back");
            // Three unread notifications minus the two opened leaves the menu counter at 1.
            Assert.Contains("QuantidadeMensagemNaoLida_Label \"1\"", app.Executar("back"));
        }

        /// <summary>Um pedido, um produto, um grupo duas vezes (sempre a sua primeira página) e uma pesquisa com mensagem,
        /// cujo título, vazio no push, é o nome da loja.</summary>
        [Fact]
        public void Push_AbrePedidoProdutoGrupoEPesquisa()
        {
            using var app = MeusPedidos();
            // An order push carries the page name and the order number, separated by ";".
            var tela = app.Executar("push PaginaParametro=MostrarUmPedido;1001");
            Assert.StartsWith("== Pedido_Info_Page", tela);
            Assert.Contains("Data_label \"10/02/2025 10:30\"", tela);
            // Four backs unwind what the push and the login left on the stack, so the next push
            // starts from the home page.
            foreach (var c in new[] { "back", "back", "back", "back" }) app.Executar(c);
            Assert.Contains("NomeProduto_Dialog_Label \"Arroz Branco Tipo 1 5 kg\"", app.Executar("push Produto=UmProdutoEspecifico;94000101"));
            app.Executar("back");
            app.Executar("push Produto=Grupo;60");
            // The group is pushed a second time, and it still opens on its first page of products.
            Assert.Contains("\"Arroz Integral 1 kg\"", app.Executar("push Produto=Grupo;60"));
            // A search push that also carries a message shows the results under the title
            // "Resultado" with an alert. The alert's title, empty in the push, is filled in with
            // the store's name.
            tela = app.Executar("push Produto=Pesquisa;arroz Mensagem=Oferta");
            Assert.StartsWith("== MainPage \"Resultado\"", tela);
            Assert.Contains("ALERT \"Mercado Modelo Boa Vista\" \"Oferta\"", tela);
            // An order push with no order number opens nothing.
            Assert.StartsWith("== MainPage \"Resultado\"", app.Executar("push PaginaParametro=MostrarUmPedido"));
            // None of the pushes, including the one missing its order number, may record an error.
            Assert.Empty(app.Erros);
        }
    }
}
