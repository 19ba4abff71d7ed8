/*
 * Tests the product dialog and what follows from it: the cart, stock and per-customer limits,
 * favourites, sharing, the club price, and recovering an abandoned cart. Rodar runs commands in
 * order and joins their output, so one Tem call can check text from any screen along the way. Tem
 * requires every fragment to be present. Ana returns a session already signed in, and Adicionar
 * adds an item while also capturing the late cart reply. Most tests end by asserting that Erros is
 * empty.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Mercado.Tests
{
    /// <summary>
    /// O diálogo do produto, o carrinho a partir do catálogo, favoritos, compartilhar, o clube e o carrinho abandonado.
    /// </summary>
    public class ProdutoTests
    {
        /// <summary>
        /// Tapping a home card by its product name opens that product's dialog. Fechar closes the
        /// dialog through its back image.
        /// </summary>
        const string Arroz = "tap Arroz Branco Tipo 1 5 kg", Cafe = "tap Café Torrado e Moído 500 g", Fechar = "tap BackButtom_Dialog_Image";

        /// <summary>
        /// Joins each command's output in the order given. With no commands, the result is an empty
        /// string.
        /// </summary>
        static string Rodar(Aplicativo app, params string[] comandos)
        {
            string saida = "";
            foreach (var c in comandos) saida += app.Executar(c);
            return saida;
        }

        static void Tem(string tela, params string[] partes)
        {
            foreach (var p in partes) Assert.Contains(p, tela);
        }

        /// <summary>The home with ana signed in from a guest's "Favoritos" (sheet, login, welcome).</summary>
        static Aplicativo Ana()
        {
            // The caller owns the returned session and disposes it in a using block.
            var app = CatalogoTests.Home();
            Rodar(app, "tap Favoritos", "answer ENTRAR", "type Email_Entry ana@exemplo.com.br", "type Senha_Entry 123456",
                "tap Entrar_Button", "answer Ok");
            return app;
        }

        // "show" after "tap Adicionar": the reply may land after the first screen.
        static string Adicionar(Aplicativo app) => Rodar(app, "tap Adicionar", "show");

        // The Arroz card of the first home section with its quantity bar.
        static string CartaoArroz(string qtd) => "Arroz Branco Tipo 1 5 kg\"(\\n.*){4}\\n\\s+StackLayout -\\n\\s+Label - \"" + qtd + "\"";

        [Fact]
        public void Dialogo_DescricaoPrecosDoClubeEstoqueBaixoESemEstoque()
        {
            using (var app = CatalogoTests.Home())
            {
                // Opening a product raises an alert over the dialog, which the next command
                // answers before the dialog is closed.
                Tem(app.Executar(Cafe), "Descricao_Dialog_Label \"Café torrado e moído, embalagem a vácuo\"", "preco_Dialog_Label \"R$ 17,90\"",
                    "clienteClube_Dialog_Label \"CLIENTE CLUBE MODELO paga\"", "precoClube_Dialog_Label \"R$ 15,90\"");
                Tem(Rodar(app, "answer Aceito", Fechar, "tap Cebola"), "Estoque_Label \"Temos apenas 400g no estoque.\"");
                // Push opens a dialog by product code, which reaches a product with no home card.
                // Without stock, the price label reads SEM ESTOQUE and the add buttons are absent.
                var t = Rodar(app, Fechar, "push Produto=UmProdutoEspecifico;94000505");   // Álcool 70% 1 L, not on the home
                Tem(t, "preco_Dialog_Label \"SEM ESTOQUE\"");
                Assert.DoesNotContain("Botoes_Add_Grid", t);
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Adicionar_ConvidadoVaiEntrarEPessoaAdicionaUnidadesEKg()
        {
            using (var app = CatalogoTests.Home())
            {
                Rodar(app, Arroz, "answer Aceito");
                // A guest can open the dialog, but adding raises the sign-in sheet. After logging
                // in, the dialog has to be reopened.
                Tem(app.Executar("tap Adicionar"), "SHEET \"Olá, você ainda não se cadastrou ou se conectou\"");
                Rodar(app, "answer ENTRAR", "type Email_Entry ana@exemplo.com.br", "type Senha_Entry 123456", "tap Entrar_Button", "answer Ok");
                // Two taps take the rice from 1 to 3 units. Here 68,70 = 3 × 22,90, the unit price
                // the cart lists, and the banana's 11,98 = 2 × 5,99.
                Tem(Rodar(app, Arroz, "tap +", "tap +"), "Qtd_Dialog_Label \"3un\"", "PrecoTotal_Dialog_Label \"R$ 68,70\""); // wholesale from 3
                Tem(Adicionar(app), "TOAST ITEM ADICIONADO AO CARRINHO");
                // After adding, the rice card on the home shows its quantity bar with 3un.
                Assert.Matches(CartaoArroz("3un"), app.Tela);
                Tem(Rodar(app, "tap Banana Prata", "tap +"), "Qtd_Dialog_Label \"2.000g\"", "PrecoTotal_Dialog_Label \"R$ 11,98\"");
                Adicionar(app);
                Tem(app.Executar("tap Carrinho"), "\"3un\" \"Arroz Branco Tipo 1 5 kg\" \"R$ 22,90\" \"R$ 68,70\"",
                    "\"2.000g\" \"Banana Prata\" \"R$ 5,99\" \"R$ 11,98\"");
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void NoCarrinho_QuantidadeAtualizadaOuRemovidoDepoisDeConfirmar()
        {
            using (var app = Ana())
            {
                Rodar(app, Arroz, "answer Aceito");
                Adicionar(app);
                // Reopening a product that is already in the cart shows the delete image. Adding
                // again then updates the existing line.
                Tem(Rodar(app, Arroz, "tap +"), "DeletaProduto_Dialog_Image");
                Tem(Adicionar(app), "TOAST ITEM ATUALIZADO NO CARRINHO");
                Tem(Rodar(app, "tap Carrinho", "back"), "\"2un\" \"Arroz Branco Tipo 1 5 kg\"");
                // Cancelar keeps the item. Only confirming Remover deletes it, which closes the
                // dialog and leaves the cart empty.
                Rodar(app, Arroz, "tap DeletaProduto_Dialog_Image", "answer Cancelar");
                Tem(app.Executar("tap DeletaProduto_Dialog_Image"), "ALERT \"Excluir\"");
                Assert.DoesNotContain("Dialog_infoProduto", Rodar(app, "answer Remover", "show"));
                Tem(app.Executar("tap Carrinho"), "\"Não há produtos no carrinho de compras.\"");
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Mais_ParaNoLimitePorClienteENoEstoque()
        {
            using (var app = CatalogoTests.Home())
            {
                Rodar(app, Arroz, "answer Aceito", "tap +", "tap +", "tap +", "tap +", "tap +");
                // The sixth tap stays at 6un and shows the per-customer limit. The onion, sold by
                // weight, stops at the 400g in stock.
                Tem(app.Executar("tap +"), "Qtd_Dialog_Label \"6un\"", "\"Este produto tem Limite de venda de 6un por cliente\"");
                Tem(Rodar(app, Fechar, "tap Cebola", "tap +"), "Qtd_Dialog_Label \"400g\"", "\"Limite de estoque atingido para este produto.\"");
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Favoritos_CoracaoAdicionaERemoveEALista()
        {
            using (var app = Ana())
            {
                Rodar(app, "tap Feijão Carioca 1 kg", "answer Aceito");
                // The show after the heart tap captures the marked icon once the reply arrives.
                Tem(Rodar(app, "tap FavoritoProduto_Dialog_Image", "show"), "\"Favorito_Marcado_Icon64x.png\"");
                app.Executar(Fechar);
                var t = app.Executar("tap Favoritos");
                Assert.StartsWith("== MainPage \"Favoritos\"", t);
                // Banana and Café are ana's on the server and also on the home: the card tap finds those.
                foreach (var p in new[] { "tap Feijão Carioca 1 kg", "tap Banana Prata", Cafe + "\nanswer Não agora" })
                {
                    // Each entry is split on newlines, so Café can carry its extra club answer.
                    // Every removal asks for confirmation, and after the last Sim the list shows
                    // its empty message.
                    Tem(Rodar(app, (p + "\ntap FavoritoProduto_Dialog_Image").Split('\n')), "ALERT \"Remover produto\"");
                    t = Rodar(app, "answer Sim", "show");
                }
                Tem(t, "\"Sem produtos favoritos...\"");
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Compartilhar_LinkDoProduto()
        {
            // The link is built on the local test server with any port and carries both product
            // codes.
            using (var app = CatalogoTests.Home())
                Assert.Matches("SHARE http://127.0.0.1:\\d+/site/Produto\\?codProduto=104&codProdutoEmpresa=94000104",
                    Rodar(app, "tap Feijão Carioca 1 kg", "answer Não", "tap CompartilhaProduto_Dialog_Image"));
        }

        [Fact]
        public void Clube_ConviteTermosAtivacaoEPrecoDoClube()
        {
            using (var app = Ana())
            {
                // A signed-in customer outside the club is invited on opening a product. Accepting
                // and agreeing to the terms activates membership. The dialog then totals 15,90
                // instead of 17,90.
                Tem(Rodar(app, Cafe, "answer Aceito"), "ALERT \"Clube Modelo\" \"Sócio do clube paga menos em centenas de produtos!");
                Tem(app.Executar("answer Quero participar"), "\"Ao participar do Clube Modelo você aceita");
                Tem(app.Executar("answer Li e aceito os termos"), "\"Ativação concluida.\"");
                Tem(app.Executar(Cafe), "PrecoTotal_Dialog_Label \"R$ 15,90\"");
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void CarrinhoAbandonado_OferecidoAoEntrarERecuperado()
        {
            using (var app = Ana())
            {
                Rodar(app, Arroz, "answer Aceito");
                Adicionar(app);
                // Logging out forgets the cart id; the cart stays open on the server.
                Rodar(app, "menu", "tap Desconectar", "answer Desconectar", "answer ENTRAR", "tap Entrar_Button");
                // Logging in again with the kept fields finds the cart still open on the server
                // and offers to recover it. Recovery brings back the single rice unit.
                Tem(app.Executar("answer Ok"), "ALERT \"Recuperação de carrinho\"");
                Tem(app.Executar("answer Sim"), "\"Carrinho recuperado com sucesso :)\"");
                var t = app.Executar("answer Visualizar carrinho");
                Assert.StartsWith("== CarrinhoCompras_Page", t);
                Tem(t, "\"1un\" \"Arroz Branco Tipo 1 5 kg\"");
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Lacunas_LimiteEmCartaoSemDescontoPrecoAntigoDepoisDoAtacadoProdutoDoPushNoSeuCartao()
        {
            using (var app = Ana())
            {
                Tem(app.Tela, "Label - \"LIMITE DE 24UN\""); // Leite Integral: a card without a discount bar
                Rodar(app, Arroz, "answer Aceito", Fechar);
                Tem(app.Executar("tap Banana Prata"), "precoAntigo_Dialog_Label \"R$ 6,99\"");
                // The pushed code opens the rice dialog. Adding 2 units must update the rice's own
                // home card, and the single 2un match shows that no other card changed.
                Rodar(app, Fechar, "push Produto=UmProdutoEspecifico;94000101", "tap +");
                Adicionar(app);
                Assert.Matches(CartaoArroz("2un"), app.Tela);
                Assert.Single(Regex.Matches(app.Tela, "Label - \"2un\""));
                Assert.Empty(app.Erros);
            }
        }
    }
}
