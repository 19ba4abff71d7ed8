/*
 * Checks the catalogue side of the app through the Aplicativo helper. Each test starts a fresh
 * install with Home(), which other test classes also use, then sends tap, back, wait and scroll
 * commands and matches text in the printed screens. The tests cover, in turn, the home's sections,
 * store bar and carousel, where each banner leads, the VEJA MAIS lists with their paging, a
 * department opened from the side menu, and the back key. Produtos turns a screen into a count of
 * product images so that two screens can be compared.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Mercado.Tests
{
    /// <summary>
    /// A home e a navegação pelo catálogo, sobre os dados do servidor stand-in.
    /// </summary>
    public class CatalogoTests
    {
        /// <summary>Um primeiro uso até a home, respondidos os avisos de boas-vindas e das cidades de entrega.</summary>
        internal static Aplicativo Home()
        {
            // A new Aplicativo is a new install, so the presentation and both notices show again
            // in every test.
            var app = new Aplicativo();
            app.PassarApresentacao();
            app.Executar("answer Ok");
            app.Executar("answer Aceito");
            return app;
        }

        /// <summary>
        /// Counts how often the product image path occurs in the text; the tests compare these
        /// counts between screens or against the page size rather than reading product names.
        /// </summary>
        static int Produtos(string tela) => Regex.Matches(tela, "img/app/produtos/").Count;

        [Fact]
        public void Home_SecoesBarraDaLojaECarrosselQueAvancaUmBannerPorToqueOuPorTempo()
        {
            using (var app = Home())
            {
                Assert.Contains("== MainPage \"Produtos\" ==", app.Tela);
                Assert.Contains("Label - \"Ofertas da semana\"", app.Tela);
                Assert.Contains("Label - \"Doces e Sobremesas\"", app.Tela);
                Assert.Contains("Label Nome_FilialSelecionada_Label \"Mercado Modelo Boa Vista\"", app.Tela);
                Assert.Contains("banners/1.png", app.Tela);
                // The first run loads the home twice (the branch chosen): still one step per tap, one timer.
                Assert.Contains("banners/2.png", app.Executar("tap Next_Caroussel_ButtonGrid"));
                // Timer trace: banner 1 at start, the tap moves to 2, five seconds of waiting
                // moves to 3, and the back arrow returns to 2.
                Assert.Contains("banners/3.png", app.Executar("wait 5"));
                Assert.Contains("banners/2.png", app.Executar("tap Back_Caroussel_ButtonGrid"));
                Assert.StartsWith("== Filiais_Seleciona_Page", app.Executar("tap Filial_Barra_Grid"));
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Banner_DeGrupoListaSeusProdutosEODeEventoAbreODepartamento()
        {
            using (var app = Home())
            {
                // The first banner is a group banner, so tapping it lists that group's products on
                // a page of its own.
                app.Executar("tap Caroussel_ImageControl");
                Assert.StartsWith("== MainPage \"Produtos Banner\" ==", app.Tela);
                Assert.Contains("Café Torrado e Moído 500 g", app.Tela);
                app.Executar("back");
                app.Executar("tap Next_Caroussel_ButtonGrid");
                // The second banner is an event banner and opens the Hortifruti department instead
                // of a product list.
                Assert.Contains("MaisCaterias_Label \"MAIS EM HORTIFRUTI\"", app.Executar("tap Caroussel_ImageControl"));
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void VejaMais_AbreAsOfertasDaSecaoOuOGrupoDoDepartamentoQuePagina24()
        {
            using (var app = Home())
            {
                // Opens the Hortifruti department first, so the next check shows that the home
                // section is not narrowed to the department seen before.
                app.Executar("tap Next_Caroussel_ButtonGrid");
                app.Executar("tap Caroussel_ImageControl");
                app.Executar("back");
                // The home's wholesale section: all of them, not those of the department seen before.
                Assert.StartsWith("== MainPage \"Leve mais, pague menos\" ==", app.Executar("tap Leve mais, pague menos"));
                app.Executar("back");
                Assert.StartsWith("== MainPage \"Exclusivas do aplicativo\" ==", app.Executar("tap Exclusivas do aplicativo"));
                // The rice bag is sold elsewhere in the catalogue; its absence shows that this
                // page lists only that section.
                Assert.DoesNotContain("Arroz Branco Tipo 1 5 kg", app.Tela);
                app.Executar("back");
                // A department's section shows the first products of the group that its VEJA MAIS lists.
                int naHome = Produtos(Regex.Match(app.Tela, "\"Hortifruti\"[\\s\\S]*?\"Açougue\"").Value);
                Assert.Equal(naHome, Produtos(app.Executar("tap Hortifruti")));
                app.Executar("back");
                Assert.StartsWith("== MainPage \"Doces e Sobremesas\" ==", app.Executar("tap Doces e Sobremesas"));
                Assert.Contains("Bala de Coco 150 g", app.Tela);
                // A VEJA MAIS list shows 24 products per page; scrolling far past the end loads
                // the next page, which brings the total to 27 here.
                Assert.Equal(24, Produtos(app.Tela));
                Assert.Equal(27, Produtos(app.Executar("scroll paginacao_ScrollView 100000")));
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Departamento_DoMenuComSecoesEMaisEmComOfertasUmaVezEGrupos()
        {
            using (var app = Home())
            {
                app.Executar("menu");
                // The side menu must name each of the four offer sections once; a section listed
                // twice or missing changes the count.
                Assert.Equal(4, Regex.Matches(app.Tela, "\"Ofertas da semana\"|\"Exclusivas do aplicativo\"|\"Preços do clube\"|\"Leve mais, pague menos\"").Count);
                Assert.StartsWith("== MainPage \"Mercearia e Alimentos\" ==", app.Executar("row ListView 4"));
                Assert.Contains("Arroz Integral 1 kg", app.Tela);
                app.Executar("tap MaisCaterias_Label");
                // The "Mais em" list must show the offers entry only once, followed by the
                // department's groups, with Arroz at row 4.
                Assert.Single(Regex.Matches(app.Tela, "\"Ofertas\"\n"));
                Assert.Contains("[4] \"Arroz\"", app.Tela);
                Assert.StartsWith("== MainPage \"Arroz\" ==", app.Executar("row SubGrupo_ListView 4"));
                // Back from a group returns to its department, not to the home.
                Assert.StartsWith("== MainPage \"Mercearia e Alimentos\" ==", app.Executar("back"));
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Voltar_DeUmaListaVaiAHomeMesmoDepoisDeUmDepartamentoENaHomeAvisaDaSaida()
        {
            using (var app = Home())
            {
                app.Executar("tap Next_Caroussel_ButtonGrid");
                app.Executar("tap Caroussel_ImageControl");
                // Back from a product list goes to the home, even when the list came from the
                // department that a banner opened.
                Assert.StartsWith("== MainPage \"Produtos\" ==", app.Executar("back"));
                app.Executar("tap Doces e Sobremesas");
                Assert.StartsWith("== MainPage \"Produtos\" ==", app.Executar("back"));
                // A back on the home does not leave at the first press; it only shows the toast.
                Assert.StartsWith("TOAST Pressione novamente para SAIR", app.Executar("back"));
            }
        }
    }
}
