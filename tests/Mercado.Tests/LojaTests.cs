/*
 * Exercises the store-level screens: the first-use intro with the choice of branch, switching
 * stores, the store information page, the menu's information items and the closed-store page.
 * `Apresentacao` walks the intro by hand so a test can choose a branch by its row, while the other
 * tests use `PassarApresentacao`. A second `Anfitriao` started from the first app's `Dados` stands
 * in for a later launch on the same device. `LojaFechada_MostraAMensagemEOBotaoDeInformacoes`
 * changes the server's data through an environment variable, so that variable must be cleared
 * again before other tests run.
 */
using System;
using System.IO;
using MercadoHost;
using Xunit;

namespace Mercado.Tests
{
    /// <summary>
    /// O primeiro uso, a troca de loja, as informações da loja e os itens do menu lateral.
    /// </summary>
    public class LojaTests
    {
        /// <summary>
        /// Taps the four intro images in order, picks the branch at the given row of
        /// `Filiais_ListView`, accepts, and goes back once. The screen returned is whatever that
        /// "back" leaves showing.
        /// </summary>
        static string Apresentacao(Aplicativo app, int filial)
        {
            foreach (var comando in new[] { "tap apresentacao1.jpg", "tap apresentacao2.jpg", "tap apresentacao3.jpg",
                "tap apresentacao4.jpg", "row Filiais_ListView " + filial, "tap ACEITAR E COMEÇAR", "back" })
                app.Executar(comando);
            return app.Tela;
        }

        [Fact]
        public void PrimeiroUso_AvisaBoasVindasECidadesESegundoInicioVaiDiretoAHome()
        {
            using (var app = new Aplicativo())
            {
                // The first pass through the intro ends with a welcome alert. Answering it brings
                // up the cities notice, which lists the served cities one per line.
                Assert.Contains("ALERT \"Seja muito bem-vindo(a)\"", app.PassarApresentacao());
                Assert.Contains("- Recife - PE\\n- Olinda - PE", app.Executar("answer Ok"));
                app.Executar("answer Aceito");
                // A fresh host started from the first app's saved data acts as a second launch. It
                // must land on the home page with no alert at all, because the notices were
                // already answered.
                using (var segundo = new Anfitriao())
                {
                    // "livre" is passed as it stands to the second host's `Iniciar`.
                    var tela = segundo.Iniciar(app.Dados, "livre");
                    Assert.StartsWith("== MainPage", tela);
                    Assert.DoesNotContain("ALERT", tela);
                }
            }
        }

        [Fact]
        public void TrocarDeLoja_MudaALojaEDesconectaAPessoa()
        {
            using (var app = new Aplicativo())
            {
                app.PassarApresentacao();
                // Logs in, then picks the branch at row 1 from "Trocar de loja". The switch only
                // takes effect after the confirmation alert that follows is answered.
                foreach (var c in new[] { "answer Ok", "answer Aceito", "menu", "tap Meus dados", "type Email_Entry ana@exemplo.com.br",
                    "type Senha_Entry 123456", "tap Entrar_Button", "answer Ok", "tap Trocar de loja", "row Filiais_ListView 1", "tap ACEITAR E COMEÇAR" })
                    app.Executar(c);
                Assert.Contains("ALERT \"Deseja trocar de loja?\"", app.Tela);
                // After "Sim", the store information label shows the address of the newly chosen
                // branch.
                Assert.Contains("LogradouroNumero_Loja_label \"Rua do Amparo, 85\"", app.Executar("answer Sim"));
                // Switching stores logs the person out, so "Meus dados" opens the login page
                // again.
                Assert.StartsWith("== Login_Page", app.Executar("tap Meus dados"));
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void InformacoesDaLoja_LigaAbreOWhatsAppEOMapa()
        {
            using (var app = new Aplicativo())
            {
                app.PassarApresentacao();
                foreach (var c in new[] { "answer Ok", "answer Aceito", "menu" })
                    app.Executar(c);
                // The menu entry labelled with the store's street address opens the store
                // information page.
                Assert.StartsWith("== Info_Empresa_Page", app.Executar("tap Rua da Aurora, 1200"));
                // The phone grid dials the landline digits with the mask removed.
                Assert.Contains("DIAL 8132221000", app.Executar("tap TelFixo_Grid"));
                // The WhatsApp icon opens a link that carries the number with the country code in
                // front.
                Assert.Contains("OPEN https://api.whatsapp.com/send?phone=+5581998761000", app.Executar("tap WhatsApp_Padrao_Icon64x.png"));
                // The map link is built from the same street, district and city text that the page
                // shows.
                Assert.Contains("OPEN https://www.google.com.br/maps/place/Rua da Aurora, 1200 Boa Vista - Recife/PE", app.Executar("tap LogradouroNumero_Loja_label"));
            }
        }

        /// <summary>
        /// A filial de Olinda abre só no primeiro domingo do mês (VariacaoMensal 1 do servidor).
        /// </summary>
        [Fact]
        public void ItensDoMenu_HorariosTaxaCidadesEFormasDePagamento()
        {
            using (var app = new Aplicativo())
            {
                // The branch at row 1 serves pickup only, so the intro warns about this before any
                // delivery item is shown.
                Assert.Contains("SOMENTE PARA RETIRADA EM LOJA", Apresentacao(app, 1));
                // Unlike the other tests, "Aceito" comes before "Ok" here, because this intro path
                // shows the notices in that order.
                foreach (var c in new[] { "answer Aceito", "answer Ok", "menu" })
                    app.Executar(c);
                // Each menu item closes the menu, which is why every check that follows reopens it
                // with "menu". The asterisk on Sunday is explained by the footnote checked next.
                Assert.Contains("\"Domingo*: 07:00 às 20:00\\n", app.Executar("tap Horários de atendimento"));
                Assert.Contains("\\n*Aberto no primeiro domingo do mês.\"", app.Tela);
                app.Executar("menu");
                Assert.Contains("ALERT \"Horários de Entrega\" \"SEGUNDA-FEIRA\\nDas 08:00 às 12:00\\n", app.Executar("tap Horários de entrega"));
                app.Executar("menu");
                // The fee alert lists each city with its fee and the free-delivery threshold, one
                // city per line.
                Assert.Contains("ALERT \"Taxa de Entrega\" \"Recife - PE: R$ 7,90 (grátis acima de R$ 200,00)\\n", app.Executar("tap Taxa de entrega"));
                app.Executar("menu");
                Assert.Contains("OPEN http", app.Executar("tap Valor mínimo de compra"));
                // The minimum-purchase item opens a site page whose query string carries two
                // numbers from the store data.
                Assert.Contains("/Home/InfoTaxaEntrega?cE=94&cF=95", app.Tela);
                Assert.Contains("ALERT \"CIDADES ATENDIDAS\"", app.Executar("tap Cidades atendidas"));
                app.Executar("menu");
                // Payment methods are shown as a list, with cash at row 0.
                Assert.Contains("[0] \"Dinheiro\"", app.Executar("tap Formas de pagamento"));
                Assert.Empty(app.Erros);
            }
        }

        [Fact]
        public void Sobre_AbreAsPaginasDoSite()
        {
            using (var app = new Aplicativo())
            {
                app.PassarApresentacao();
                foreach (var c in new[] { "answer Ok", "answer Aceito", "menu" })
                    app.Executar(c);
                Assert.Contains("OPEN http", app.Executar("tap Quem somos"));
                Assert.Contains("/site/Home/About", app.Tela);
                Assert.Contains("/Home/Termos", app.Executar("tap Termos de uso"));
                Assert.Contains("/Home/Privacidade", app.Executar("tap Privacidade"));
                Assert.Contains("OPEN https://vendor-site.example", app.Executar("tap Desenvolvido por"));
            }
        }

        [Fact]
        public void LojaFechada_MostraAMensagemEOBotaoDeInformacoes()
        {
            // A unique file name keeps parallel or repeated runs from writing over one another.
            string dados = Path.Combine(Path.GetTempPath(), "fechada-" + Guid.NewGuid().ToString("N") + ".json");
            // Copies the server's default data and flips only the open flag. The replacement needs
            // the exact text `"aberta": true`, so if the spacing in the data file changes, the
            // store stays open and the test fails.
            File.WriteAllText(dados, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dados.json")).Replace("\"aberta\": true", "\"aberta\": false"));
            // The server reads this variable at startup, so it has to be set before the
            // `Aplicativo` is created.
            Environment.SetEnvironmentVariable("MERCADO_SERVIDOR_DADOS", dados);
            try
            {
                using (var app = new Aplicativo())
                {
                    var tela = app.PassarApresentacao();
                    Assert.StartsWith("== Mensagens_Page", tela);
                    Assert.Contains("Titulo_Label \"Loja fechada\"", tela);
                    Assert.Contains("Mensagem_Label \"Estamos em manutenção. Voltamos em breve.\"", tela);
                    Assert.StartsWith("== Info_Empresa_Page", app.Executar("tap Mais informações"));
                }
            }
            finally
            {
                // Setting the variable to null removes it, so later tests start the server with
                // its default data again.
                Environment.SetEnvironmentVariable("MERCADO_SERVIDOR_DADOS", null);
                File.Delete(dados);
            }
        }
    }
}
