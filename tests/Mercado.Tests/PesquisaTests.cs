/*
 * Drives the home screen's product search through scripted sessions. Each test opens a fresh home
 * with CatalogoTests.Home and sends text commands through Executar. It then checks either the text
 * that command returns or the latest screen in Tela. Commands act on whatever screen is current,
 * so they must run in order: tap Pesquisar, then type, then enter or row.
 */
using Xunit;

namespace Mercado.Tests
{
    /// <summary>
    /// A pesquisa de produtos na home, sobre os dados do servidor stand-in.
    /// </summary>
    public class PesquisaTests
    {
        [Fact]
        public void MaisPesquisadas_AbremComAPesquisaEUmaDelasPesquisa()
        {
            using (var app = CatalogoTests.Home())
            {
                app.Executar("tap Pesquisar");
                // Nothing has been typed yet, so these rows are the most-searched terms, and row 5
                // is picked by its index.
                Assert.Contains("[0] \"arroz\"", app.Tela);
                Assert.Contains("[5] \"chocolate\"", app.Tela);
                Assert.StartsWith("== MainPage \"Resultado\" ==", app.Executar("row Sugestao_PalavrasPesquisa_ListView 5"));
                Assert.Contains("Chocolate ao Leite 90 g", app.Tela);
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Sugestoes_DesdeATerceiraLetraEUmaDelasPesquisa()
        {
            using (var app = CatalogoTests.Home())
            {
                app.Executar("tap Pesquisar");
                // With four letters typed, suggestions replace the most-searched list. Picking one
                // also copies its text into the search bar.
                app.Executar("type Pesquisa_SearchBar choc");
                Assert.Contains("[2] \"Chocolate ao Leite 90 g\"", app.Tela);
                Assert.StartsWith("== MainPage \"Resultado\" ==", app.Executar("row Sugestao_PalavrasPesquisa_ListView 2"));
                Assert.Contains("SearchBar Pesquisa_SearchBar \"Chocolate ao Leite 90 g\"", app.Tela);
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Pesquisar_MostraAsSecoesOuAvisaDePalavraCurtaOuSemResultado()
        {
            using (var app = CatalogoTests.Home())
            {
                app.Executar("tap Pesquisar");
                // The outcomes run in order: a short term raises one alert, an unmatched term
                // raises another, and a term found across departments opens a result page with a
                // section for each.
                app.Executar("type Pesquisa_SearchBar ab");
                Assert.Contains("ALERT \"Atenção\" \"Palavra muito pequena para pesquisar!", app.Executar("enter Pesquisa_SearchBar"));
                app.Executar("type Pesquisa_SearchBar xyzw");
                Assert.Contains("ALERT \"Atenção\" \"Sem resultados para a pesquisa realizada.\"", app.Executar("enter Pesquisa_SearchBar"));
                app.Executar("type Pesquisa_SearchBar creme");
                Assert.StartsWith("== MainPage \"Resultado\" ==", app.Executar("enter Pesquisa_SearchBar"));
                Assert.Contains("Label - \"Higiene e Beleza\"", app.Tela);
                Assert.Contains("Sorvete de Creme 2 L", app.Tela);
            }
        }

        [Fact]
        public void TermoDeDepartamentoOuGrupo_AbreODepartamentoOuOGrupoEGrupoVazioAvisa()
        {
            using (var app = CatalogoTests.Home())
            {
                app.Executar("tap Pesquisar");
                // A term that names a department or group opens that page instead of a result
                // list. A group with no products only shows the empty-group alert. Back returns to
                // the home before each new search.
                app.Executar("type Pesquisa_SearchBar carnes");
                Assert.StartsWith("== MainPage \"Açougue\" ==", app.Executar("enter Pesquisa_SearchBar"));
                Assert.Contains("MaisCaterias_Label \"MAIS EM AÇOUGUE\"", app.Tela);
                app.Executar("back");
                app.Executar("tap Pesquisar");
                app.Executar("type Pesquisa_SearchBar bombom");
                Assert.StartsWith("== MainPage \"Bomboniere\" ==", app.Executar("enter Pesquisa_SearchBar"));
                Assert.Contains("Bombom Sortido 250 g", app.Tela);
                app.Executar("back");
                app.Executar("tap Pesquisar");
                app.Executar("type Pesquisa_SearchBar oriental");
                Assert.Contains("\"Não há produtos neste grupo.\"", app.Executar("enter Pesquisa_SearchBar"));
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Voltar_FechaAPesquisaEVoltaAHome()
        {
            using (var app = CatalogoTests.Home())
            {
                app.Executar("tap Pesquisar");
                Assert.Contains("SearchBar Pesquisa_SearchBar", app.Tela);
                // Back from an open search drops the search bar. Back from a result page lands on
                // the home, which is titled Produtos.
                Assert.DoesNotContain("SearchBar Pesquisa_SearchBar", app.Executar("back"));
                Assert.Contains("StackLayout MainLayout", app.Tela);
                app.Executar("tap Pesquisar");
                app.Executar("type Pesquisa_SearchBar chocolate");
                app.Executar("enter Pesquisa_SearchBar");
                Assert.StartsWith("== MainPage \"Produtos\" ==", app.Executar("back"));
                Assert.Contains("StackLayout MainLayout", app.Tela);
            }
        }
    }
}
