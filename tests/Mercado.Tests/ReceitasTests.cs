/*
 * Covers recipes and the barbecue planner in two ways: scripted sessions through Aplicativo, and
 * direct calls to Planejamento for the quantity rules. Iniciar skips the introduction, answers the
 * start-up alerts, opens the menu and can sign in through Meus dados. Planejar isolates the data
 * folder, fixes the pt-BR culture so quantities format like "3.990 g", and fills the page's static
 * item list with every item checked. It then runs SetAll and returns each item's formatted value
 * by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Churrasqueiro;
using Xunit;

namespace Mercado.Tests
{
    /// <summary>
    /// As receitas e o churrasqueiro.
    /// </summary>
    public class ReceitasTests
    {
        static Aplicativo Iniciar(bool comPessoa = false)
        {
            var app = new Aplicativo();
            app.PassarApresentacao();
            // The two answers dismiss the start-up alerts in sequence, and menu leaves the side
            // menu open for the next tap.
            foreach (var c in new[] { "answer Ok", "answer Aceito", "menu" })
                app.Executar(c);
            if (comPessoa)
                foreach (var c in new[] { "tap Meus dados", "type Email_Entry ana@exemplo.com.br", "type Senha_Entry 123456", "tap Entrar_Button", "answer Ok" })
                    app.Executar(c);
            return app;
        }

        [Fact]
        public void Receitas_MostraAsCategoriasEOsFavoritosDaPessoa()
        {
            using (var app = Iniciar(true))
            {
                // The favourites list belongs to the signed-in person, so this test needs
                // comPessoa set to true.
                Assert.Contains("[3] \"Drinks\"", app.Executar("tap Receitas"));
                Assert.Contains("[1] \"Picanha na Brasa\"", app.Executar("tap Favoritos"));
                Assert.StartsWith("== Receita_Page \"Bolo de Cenoura com Cobertura de Chocolate\"", app.Executar("row FavoritosReceitas_ListView 0"));
                Assert.Empty(app.Erros);
            }
        }

        /// <summary>
        /// "Bolos e Tortas" tem 27 receitas: 25 na primeira página, as outras ao rolar.
        /// </summary>
        [Fact]
        public void ReceitasDaCategoria_PaginaAoRolarEAvisaCategoriaVazia()
        {
            using (var app = Iniciar())
            {
                app.Executar("tap Receitas");
                var primeira = app.Executar("row Categorias_ListView 0");
                Assert.Contains("\"Torta de Banana\"", primeira);
                Assert.DoesNotContain("\"Cuca de Uva\"", primeira);
                // A long scroll loads the next page. Back returns to the categories, where row 3
                // has no recipes.
                Assert.Contains("\"Cuca de Uva\"", app.Executar("scroll paginacao_ScrollView 5000"));
                app.Executar("back");
                Assert.Contains("ALERT \"Mercado Modelo Boa Vista\" \"Este grupo ainda está sem receitas\"", app.Executar("row Categorias_ListView 3"));
            }
        }

        [Fact]
        public void Pesquisa_PedeTresLetrasEAbreAReceitaAchada()
        {
            using (var app = Iniciar())
            {
                app.Executar("tap Receitas");
                app.Executar("tap Pesquisar");
                // Two letters are rejected, while "rolo" finds a recipe containing it.
                app.Executar("type Pesquisa_SearchBar bo");
                Assert.Contains("ALERT \"Atenção\" \"Palavra muito pequena", app.Executar("enter Pesquisa_SearchBar"));
                app.Executar("type Pesquisa_SearchBar rolo");
                Assert.Contains("Label - \"Bolo de Rolo\"", app.Executar("enter Pesquisa_SearchBar"));
                Assert.StartsWith("== Receita_Page \"Bolo de Rolo\"", app.Executar("tap Bolo de Rolo"));
            }
        }

        /// <summary>
        /// Dois planos seguidos: o segundo (sem quem beba, sem carne bovina) não herda os vegetarianos nem a lista do primeiro.
        /// </summary>
        [Fact]
        public void Churrasqueiro_DoisPlanosComResumoECompartilhamento()
        {
            using (var app = Iniciar())
            {
                app.Executar("tap Churrasqueiro");
                // Next with every guest slider at zero is refused with an alert.
                Assert.Contains("ALERT \"Seu churrasco não tem convidados?\"", app.Executar("tap Próximo"));
                // Choosing the bottle type comes before setting drinkers and vegetarians. These
                // counts match Planejamento_ComVegetarianosEVodka, so the meat matches its 3.990
                // g.
                foreach (var c in new[] { "slide Homem_Slider 10", "slide Mulher_Slider 8", "slide Crianca_Slider 4", "tap Próximo", "answer Configurar agora",
                    "answer Garrafa 600ml", "back", "slide QtdHomens_Bebem_Slider 6", "slide QtdMulheres_Bebem_Slider 4",
                    "slide QtdHomens_Vegetarianos_Slider 2", "slide QtdMulheres_Vegetarianas_Slider 1", "tap Próximo" })
                    app.Executar(c);
                var resumo = app.Executar("tap Próximo");
                Assert.Contains("[0] \"Carne Bovina\" \"3.990 g\"", resumo);
                Assert.Contains("[5] \"Cerveja (Garrafa 600ml)\" \"64 un\"", resumo);
                // The shared text lists the guests first, then the shopping list in the same
                // formatted quantities.
                Assert.Contains("SHARE CHURRASQUEIRO\n\nConvidados\nHomens: 10\nMulheres: 8\nCrianças: 4\n\nLISTA DE COMPRAS\n\nCarne Bovina: 3.990 g\n",
                    app.Executar("tap Compartilhar lista de compras"));

                // Three backs return to the guest sliders. With nobody drinking and the toggle on,
                // the summary starts with pork, and beer moves to row 4 at 0 un.
                foreach (var c in new[] { "back", "back", "back", "slide Homem_Slider 100", "slide Mulher_Slider 100", "slide Crianca_Slider 100", "tap Próximo",
                    "slide QtdHomens_Bebem_Slider 0", "slide QtdMulheres_Bebem_Slider 0", "tap Próximo", "toggle on" })
                    app.Executar(c);
                resumo = app.Executar("tap Próximo");
                Assert.Contains("[0] \"Carne Suína\" \"23.750 g\"", resumo);
                Assert.Contains("[4] \"Cerveja (Garrafa 600ml)\" \"0 un\"", resumo);
                Assert.Empty(app.Erros);
            }
        }

        static Dictionary<string, string> Planejar(int h, int m, int c, int hb, int mb, int hv, int mv, int cv, params string[] itens)
        {
            // Each call gets its own temporary folder, so saved state from one plan does not reach
            // another.
            Environment.SetEnvironmentVariable("MERCADO_DADOS", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "churrasco-" + Guid.NewGuid().ToString("N"))).FullName);
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            // TipoCerveja and lista are static, so they must be set before SetAll, which writes
            // each item's Value in place.
            Churrasqueiro_ListaItens_Page.TipoCerveja = "Cerveja";
            Churrasqueiro_ListaItens_Page.lista = itens.Select(n => new ItemChurrasco { Nome = n, IsCheck = true }).ToList();
            new Planejamento(h, m, c, hb, mb, hv, mv, cv).SetAll();
            // ToDictionary throws on repeated names, so each item must be listed only once.
            return Churrasqueiro_ListaItens_Page.lista.ToDictionary(i => i.Nome, i => i.Value);
        }

        [Fact]
        public void Planejamento_ComVegetarianosEVodka()
        {
            // The arguments are men, women and children, then drinking men and women, then
            // vegetarian men, women and children.
            var q = Planejar(10, 8, 4, 6, 4, 2, 1, 0, "Carne Bovina", "Frango", "Cerveja", "Vodka", "Fósforo (40un)", "Gelo Kg", "Açúcar");
            // Carne: (8 x 450 + 7 x 350 + 4 x 150) g = 6,65 kg; a bovina leva 60%.
            Assert.Equal("3.990 g", q["Carne Bovina"]);
            // Chicken takes the other 40% of the 6,65 kg: 6.650 × 0,4 = 2.660 g.
            Assert.Equal("2.660 g", q["Frango"]);
            Assert.Equal("64 un", q["Cerveja"]);
            Assert.Equal("2.300 ml", q["Vodka"]);
            Assert.Equal("230 g", q["Açúcar"]);
            Assert.Equal("1 un", q["Fósforo (40un)"]);
            Assert.Equal("14.000 g", q["Gelo Kg"]);
        }

        [Fact]
        public void Planejamento_TrezentosConvidadosSemQuemBeba()
        {
            // Three hundred guests with nobody drinking: beer comes to 0 un.
            var q = Planejar(100, 100, 100, 0, 0, 0, 0, 0, "Frango", "Linguiça", "Cerveja", "Fósforo (40un)", "Gelo Kg", "Açúcar", "Churrasqueira");
            Assert.Equal("47.500 g", q["Frango"]);
            Assert.Equal("0 un", q["Cerveja"]);
            Assert.Equal("6.000 g", q["Açúcar"]);
            Assert.Equal("2 un", q["Fósforo (40un)"]);
            Assert.Equal("100.000 g", q["Gelo Kg"]);
            Assert.Equal("6 un", q["Churrasqueira"]);
        }
    }
}
