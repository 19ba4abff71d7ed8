using Xunit;

namespace Mercado.Tests
{
    /// <summary>
    /// O início do aplicativo como no telefone: App, splash, o primeiro uso e a home com o menu lateral.
    /// </summary>
    public class InicioTests
    {
        [Fact]
        public void PrimeiroUso_PassaPelaApresentacaoEChegaAHomeComAsSecoesDoServidor()
        {
            using (var app = new Aplicativo())
            {
                Assert.StartsWith("== Apresentacao_Page", app.Tela);

                var home = app.PassarApresentacao();

                Assert.StartsWith("== MainPage", home);
                // "Ofertas da semana" is the first offer section of the server stand-in's data (getHome).
                Assert.Contains("Label - \"Ofertas da semana\"", home);
                Assert.Empty(app.Erros);
            }
        }
    }
}
