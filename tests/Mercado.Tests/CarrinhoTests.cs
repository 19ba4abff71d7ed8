using Xunit;

namespace Mercado.Tests
{
    /// <summary>
    /// The cart page and the choice of delivery or pickup, as Ana (seeded, one address in Recife) uses them.
    /// Stand-in data: Amaciante R$ 14,90 un; Cebola R$ 5,49/kg in steps of 250 g with 400 g in stock; Picanha R$ 79,90/kg;
    /// minimums: delivery Recife R$ 50, Olinda R$ 70, pickup R$ 30.
    /// </summary>
    public class CarrinhoTests
    {
        /// <summary>Ana logged in, the given catalogue commands done, the cart open.</summary>
        static Aplicativo Carrinho(params string[] compras)
        {
            var app = new Aplicativo();
            app.PassarApresentacao();
            app.Executar("menu");
            // The sign-in sheet the home asked for shows once the menu is drawn; else through "Meus dados" (as CheckoutTests).
            app.Executar(app.Executar("answer Aceito").Contains("SHEET") ? "answer ENTRAR" : "tap Meus dados");
            foreach (var c in new[] { "type Email_Entry ana@exemplo.com.br", "type Senha_Entry 123456", "tap Entrar", "tap Início" })
                app.Executar(c);
            foreach (var c in compras)
                app.Executar(c);
            app.Executar("tap Carrinho");
            return app;
        }

        static readonly string[] Amaciantes = { "tap Amaciante 2 L", "answer Aceito", "tap +", "tap Adicionar" };

        [Fact]
        public void Carrinho_CadaItemComQuantidadePrecoETotal()
        {
            using var app = Carrinho(Amaciantes[0], Amaciantes[1], Amaciantes[2], Amaciantes[3], "tap Cebola", "tap Adicionar",
                "tap Picanha Bovina", "answer Não agora", "tap Adicionar");
            Assert.StartsWith("== CarrinhoCompras_Page", app.Tela);
            Assert.Contains("QtdTotal_Label \"3 itens\"", app.Tela);
            Assert.Contains("Total_Label \"R$ 111,07\"", app.Tela);
            Assert.Contains("[0] \"2un\" \"Amaciante 2 L\" \"R$ 14,90\" \"R$ 29,80\"", app.Tela);
            Assert.Contains("[1] \"250g\" \"Cebola\" \"R$ 5,49\" \"R$ 1,37\"", app.Tela);
            Assert.Empty(app.Erros);
        }

        /// <summary>The dialog of a kg item near its stock opens at the cart's quantity (it was raised to the whole stock).</summary>
        [Fact]
        public void Dialogo_AlteraAteOEstoque_RemoveAteOCarrinhoVazio()
        {
            using var app = Carrinho("tap Cebola", "answer Aceito", "tap Adicionar");
            Assert.Contains("Qtd_Dialog_Label \"250g\"", app.Executar("row Carrinho_ListView 0"));
            Assert.Contains("SHARE http", app.Executar("tap COMPARTILHAR"));
            Assert.Contains("ALERT \"Atenção\" \"Limite de estoque atingido para este produto.\"", app.Executar("tap +"));
            Assert.Contains("[0] \"400g\" \"Cebola\" \"R$ 5,49\" \"R$ 2,20\"", app.Executar("tap ATUALIZAR"));
            app.Executar("row Carrinho_ListView 0");
            app.Executar("tap DeletaProduto_Dialog_Image");
            var tela = app.Executar("answer Remover");
            Assert.Contains("\"Seu carrinho de compras está vazio.\"", tela);
            Assert.DoesNotContain("Main_Grid", tela);
            Assert.Empty(app.Erros);
        }

        [Fact]
        public void Continuar_AbaixoDoMinimoDaEntrega_RetiradaChegaAoCheckout()
        {
            using var app = Carrinho(Amaciantes[0], Amaciantes[1], Amaciantes[2], Amaciantes[3], "tap Cebola", "tap Adicionar");
            app.Executar("tap CONTINUAR");
            Assert.Contains("valor mínimo de R$ 50,00\\n\\nNo momento sua compra está no valor de R$ 31,17", app.Executar("tap Entrega_Button"));
            Assert.StartsWith("== FinalizaPedido_Page", app.Executar("tap Retirada_Button"));
            Assert.Empty(app.Erros);
        }

        /// <summary>Two delivery addresses in cities of different minimums: the chosen one (setPrincipal) decides.</summary>
        [Fact]
        public void Continuar_EnderecoEscolhidoDecideOMinimoDaEntrega()
        {
            using var app = Carrinho("menu", "tap Meus endereços", "tap Adicionar endereço", "answer NÃO", "type Cep_Entry 53020140",
                "type Numero_Entry 40", "type Complemento_Entry Casa", "tap Salvar", "back", "tap Início",
                Amaciantes[0], Amaciantes[1], "tap +", "tap +", "tap +", "tap Adicionar");
            Assert.Contains("EnderecoParte2_Label \"Boa Vista - Recife\"", app.Executar("tap CONTINUAR"));
            app.Executar("tap EnderecoSelecionado_Grid");
            app.Executar("answer Rua do Amparo, 40\\nAmparo - Olinda\\n");
            Assert.Contains("valor mínimo de R$ 70,00", app.Executar("tap Entrega_Button"));
            app.Executar("tap Close_icon64x.png");
            Assert.Contains("EnderecoParte2_Label \"Amparo - Olinda\"", app.Executar("tap CONTINUAR"));
            app.Executar("tap EnderecoSelecionado_Grid");
            app.Executar("answer Rua da Aurora, 325\\nBoa Vista - Recife\\n");
            Assert.StartsWith("== FinalizaPedido_Page", app.Executar("tap Entrega_Button"));
            Assert.Empty(app.Erros);
        }

        /// <summary>After the account is deleted the cart stays: no address leads to the address form, pickup to the login sheet.</summary>
        [Fact]
        public void Continuar_SemEnderecoVaiAoCadastro_SemLoginVaiAoLogin()
        {
            using var app = Carrinho(Amaciantes[0], Amaciantes[1], "tap +", "tap +", "tap Adicionar", "menu", "tap Meus dados", "tap Excluir conta",
                "answer CONFIRMAR", "tap Início");
            app.Executar("tap CONTINUAR");
            Assert.Contains("é preciso tem um endereço cadastrado", app.Executar("tap Entrega_Button"));
            Assert.StartsWith("== CadastroEndereco_Page", app.Executar("answer Sim, cadastrar endereço"));
            foreach (var c in new[] { "back", "back", "back", "tap CONTINUAR" })   // its two notices (no addresses for nobody), then the page
                app.Executar(c);
            // Not answered: ENTRAR would leave the static CarrinhoCompras_Page.IsCarrinho set for the next test's login.
            Assert.Contains("SHEET \"Olá, você ainda não se cadastrou ou se conectou\" [ENTRAR] [CADASTRAR-SE]", app.Executar("tap Retirada_Button"));
            Assert.Empty(app.Erros);
        }

        /// <summary>A product added again from an order joins its line in the cart (the order's item had another Id).</summary>
        [Fact]
        public void ProdutoDeUmPedido_SomaALinhaDoCarrinho()
        {
            using var app = Carrinho("tap Arroz Branco Tipo 1 5 kg", "answer Aceito", "tap Adicionar", "menu", "tap Meus pedidos",
                "row Pedidos_ListView 1", "row Produtos_ListView 0", "tap +", "tap Adicionar", "back", "back", "tap Início");
            Assert.Contains("QtdTotal_Label \"1 item\"", app.Tela);
            Assert.Contains("[0] \"2un\" \"Arroz Branco Tipo 1 5 kg\"", app.Tela);
            Assert.Empty(app.Erros);
        }
    }
}
