/*
 * Drives the app through its side-menu account flows and checks the rendered screen text after
 * each step. The shared helpers chain into one another: `Executar` runs scripted commands,
 * `AbrirLogin` gets a fresh app from the intro to the login page, and `Entrar` signs in the seeded
 * person on top of that. `EnderecoTests` imports these helpers statically, so changing their end
 * screen or the default password changes those tests too. Each test owns one `Aplicativo` in a
 * `using` block, so no state carries over between tests.
 */
using Xunit;

namespace Mercado.Tests
{
    /// <summary>
    /// Entrar e sair, cadastrar-se, meus dados e excluir a conta, pelo menu lateral do aplicativo.
    /// </summary>
    public class ContaTests
    {
        /// <summary>
        /// Runs the commands in the given order and returns the screen after the last one. With no
        /// commands it returns the current screen unchanged. Callers that need an earlier screen
        /// must call `app.Executar` themselves, because this helper keeps only the final one.
        /// </summary>
        internal static string Executar(Aplicativo app, params string[] comandos)
        {
            foreach (var c in comandos) app.Executar(c);
            return app.Tela;
        }

        /// <summary>Do primeiro uso até a página de login: menu, aceite das cidades, "Meus dados" de um visitante.</summary>
        internal static string AbrirLogin(Aplicativo app)
        {
            // The intro has to be passed before the menu command means anything. The following
            // "answer Aceito" dismisses the cities notice that the intro leaves open.
            app.PassarApresentacao();
            // A visitor with no stored person who taps "Meus dados" gets the login page rather
            // than the data form.
            return Executar(app, "menu", "answer Aceito", "tap Meus dados");
        }

        /// <summary>Entra como a pessoa dos dados do servidor e fecha as boas-vindas (o menu segue aberto).</summary>
        internal static string Entrar(Aplicativo app, string senha = "123456")
        {
            // Leaves the app on the login page with empty fields, so the next typed values are the
            // only ones used.
            AbrirLogin(app);
            // The default password is the seeded one. Passing another value lets a test reach the
            // wrong-password or inactive-user alerts. "answer Ok" closes the welcome alert so that
            // callers start from the open menu.
            return Executar(app, "type Email_Entry ana@exemplo.com.br", "type Senha_Entry " + senha, "tap Entrar", "answer Ok");
        }

        [Fact]
        public void Entrar_RecusaCampoVazioESenhaErradaEDaBoasVindas()
        {
            using (var app = new Aplicativo())
            {
                AbrirLogin(app);
                // Tapping with nothing typed must be stopped before any server call, and the alert
                // names the blank login field.
                Assert.Contains("ALERT \"Atenção!\" \"Campo Login em branco.\"", app.Executar("tap Entrar"));
                // A domain with a hyphen or a digit is an address; text around one is not.
                Assert.Contains("\"Este usúario esta inativo, excluido ou ainda não foi cadastrado.\"",
                    Executar(app, "type Email_Entry bia@mercado-24h.com.br", "type Senha_Entry 654321", "tap Entrar"));
                // Only the email changes, so the password typed on the previous step stays in its
                // field.
                Assert.Contains("\"Email inválido.\"", Executar(app, "type Email_Entry ana@exemplo.com.br, bia", "tap Entrar"));
                // A well-formed, known email paired with the wrong password gets the combined
                // email-or-password alert, not the inactive-user one.
                Assert.Contains("\"E-MAIL ou SENHA inválido.\"",
                    Executar(app, "type Email_Entry ana@exemplo.com.br", "type Senha_Entry 654321", "tap Entrar"));
                // The email field keeps its last value, so retyping only the password is enough to
                // log in.
                var tela = Executar(app, "type Senha_Entry 123456", "tap Entrar");
                Assert.Contains("ALERT \"Seja Bem-vindo!\" \"Olá Ana Souza\"", tela);
                // Once someone is logged in, the menu shows a "Desconectar" entry, which
                // `Desconectar_LimpaAPessoaEOMenuVoltaAoVisitante` relies on.
                Assert.Contains("Label - \"Desconectar\"", tela);
            }
        }

        [Fact]
        public void EsqueceuASenha_AbreARecuperacaoDoSite()
        {
            using (var app = new Aplicativo())
            {
                AbrirLogin(app);
                // The local server listens on a port that changes between runs, so the test
                // matches the URL with `\d+` instead of a fixed number.
                Assert.Matches("OPEN http://127.0.0.1:\\d+/site/User/RecuperacaoSenha", app.Executar("tap Recuperar Senha"));
            }
        }

        [Fact]
        public void Cadastrar_RecusaCpfUsadoESenhaCurtaEPedeOEndereco()
        {
            using (var app = new Aplicativo())
            {
                AbrirLogin(app);
                // The taken-CPF alert appears as soon as the field is typed, before any save,
                // because the seeded person already holds that number.
                Assert.Contains("ALERT \"CPF JÁ CADASTRADO!\"", Executar(app, "tap Cadastrar-se", "type Cpf_Entry 52998224725"));
                // "TENTAR OUTRO CPF" closes the alert and keeps the form open. Both terms switches
                // must be toggled on, or saving would stop on them rather than on the password
                // length.
                Executar(app, "answer TENTAR OUTRO CPF", "type Cpf_Entry 98765432100", "type NomeCompleto_Entry Carla Mendes",
                    "type DataNascimento_Entry 21031990", "type TelCelular_Entry 81991234567", "type Email_Entry carla@exemplo.com.br",
                    "type Senha_Entry abc1234", "type ConfirmaSenha_Entry abc1234", "toggle IsTermosUso_Switch", "toggle IsPrivacidade_Switch");
                // Eight raw digits come back masked as a day/month/year date, which shows that the
                // date mask runs on each typed value.
                Assert.Contains("Entry DataNascimento_Entry \"21/03/1990\"", app.Tela);
                // Eleven digits become a two-digit area code in parentheses plus a 5-4 split.
                Assert.Contains("Entry TelCelular_Entry \"(81) 99123-4567\"", app.Tela);
                // Seven characters: the page, its placeholder and this alert ask for eight.
                Assert.Contains("\"Senha deve conter no minimo 8 Caracteres.\"", app.Executar("tap Salvar_Button"));

                // Both password fields are retyped together. Changing only one would leave them
                // unequal.
                var tela = Executar(app, "type Senha_Entry abcd1234", "type ConfirmaSenha_Entry abcd1234", "tap Salvar_Button");
                // A successful registration goes straight on to the address page instead of back
                // to the menu.
                Assert.StartsWith("== CadastroEndereco_Page", tela);
                Assert.Contains("\"Seu cadastro foi realizado com sucesso.\\n\\nAgora só falta o seu endereço.\"", tela);
                // Logged in: the menu's "Meus dados" opens the new person's data (not a second registration).
                Assert.StartsWith("== CadastroCliente_Page \"Meus dados\"", Executar(app, "answer Ok", "answer NÃO", "back", "menu", "tap Meus dados"));
            }
        }

        [Fact]
        public void MeusDados_VemDoServidorEAtualiza()
        {
            using (var app = new Aplicativo())
            {
                Entrar(app);
                var tela = app.Executar("tap Meus dados");
                Assert.Contains("Entry Cpf_Entry \"529.982.247-25\"", tela);
                Assert.Contains("Entry TelFixo_Entry \"(81) 3222-1111\"", tela);

                // Saving the update needs the password typed twice, and the new landline number is
                // typed as raw digits.
                Assert.Contains("\"Ana Souza seu cadastro foi atualizado.\"", Executar(app, "type TelFixo_Entry 8133334444",
                    "type Senha_Entry senha1234", "type ConfirmaSenha_Entry senha1234", "tap Atualizar"));
                // The form is reopened through the menu, so the masked new number proves the
                // change came back from the server rather than from the page still on screen.
                Assert.Contains("Entry TelFixo_Entry \"(81) 3333-4444\"", Executar(app, "answer Ok", "menu", "tap Meus dados"));
            }
        }

        [Fact]
        public void ExcluirConta_DesconectaEAPessoaNaoEntraMais()
        {
            using (var app = new Aplicativo())
            {
                Entrar(app);
                // Deleting an account first asks for confirmation, and nothing is deleted until
                // "CONFIRMAR" is answered.
                Assert.Contains("ALERT \"CONFIRMA A EXCLUSÃO?\"", Executar(app, "tap Meus dados", "tap Excluir conta"));
                Assert.Contains("\"Ana Souza seu cadastro foi EXCLUIDO.\"", app.Executar("answer CONFIRMAR"));
                // Deleting the account also logs the person out, so "Meus dados" leads to the
                // login page. "Entrar" is tapped there with no new typing.
                var tela = Executar(app, "answer Ok", "menu", "tap Meus dados", "tap Entrar");
                // The deleted person is refused with the same message that an unregistered email
                // gets.
                Assert.Contains("\"Este usúario esta inativo, excluido ou ainda não foi cadastrado.\"", tela);
            }
        }

        [Fact]
        public void Desconectar_LimpaAPessoaEOMenuVoltaAoVisitante()
        {
            using (var app = new Aplicativo())
            {
                Entrar(app);
                // Logging out asks first, and only the "Desconectar" answer clears the stored
                // person.
                Assert.Contains("ALERT \"DESEJA DESCONECTAR?\"", app.Executar("tap Desconectar"));
                // Once the person is cleared, the home shows the sheet it shows to visitors.
                Assert.Contains("SHEET \"Olá, você ainda não se cadastrou ou se conectou\"", app.Executar("answer Desconectar"));
                // No person stored: the form opens to register, not as "Meus dados".
                Assert.StartsWith("== CadastroCliente_Page \"Cadastrar-se\"", app.Executar("answer CADASTRAR-SE"));
                // Going back to the menu shows no logout entry, so the menu has returned to its
                // visitor state.
                Assert.DoesNotContain("\"Desconectar\"", Executar(app, "back", "menu"));
            }
        }
    }
}
