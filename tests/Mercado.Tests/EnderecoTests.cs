/*
 * Tests adding, finding and managing addresses through the app's screens, reusing the login
 * helpers imported statically from `ContaTests`. Most tests start from `AbrirFormulario`, which
 * logs in and opens an empty address form. The steps then type a CEP or search for one by street
 * or city, and check what the form and the address list show. The last test works on the address
 * already seeded for the logged-in person.
 */
using Xunit;
using static Mercado.Tests.ContaTests;

namespace Mercado.Tests
{
    /// <summary>
    /// Adicionar um endereço pelo CEP, achar o CEP pela rua, meus endereços.
    /// </summary>
    public class EnderecoTests
    {
        /// <summary>Entra, abre Meus endereços e o formulário do "+" e recusa a oferta da taxa por região.</summary>
        static string AbrirFormulario(Aplicativo app)
        {
            // Logs in with the seeded account and leaves the menu open, so "Meus endereços" can be
            // tapped directly.
            Entrar(app);
            // Adding an address first offers the per-region fee, and "NÃO" declines it so the
            // plain form opens.
            return Executar(app, "tap Meus endereços", "tap Adicionar endereço", "answer NÃO");
        }

        [Fact]
        public void AdicionarEndereco_PeloCep_RecusaCepDesconhecidoEForaDaEntrega()
        {
            using (var app = new Aplicativo())
            {
                // The returned screen is not used. The tests check the screen after each of their
                // own commands.
                AbrirFormulario(app);
                // An unknown CEP is caught while typing, before the save button is tapped.
                Assert.Contains("SHEET \"CEP NÃO ENCONTRADO\\nO que deseja fazer?\"", app.Executar("type Cep_Entry 99999999"));

                // Caruaru (132 km) is beyond the store's delivery distance.
                Executar(app, "answer TENTAR OUTRO CEP", "type Cep_Entry 55002000", "type Numero_Entry 10", "type Complemento_Entry Casa 1");
                // The city is filled in from the CEP lookup, so the distance check on saving works
                // with that looked-up place.
                Assert.Contains("Entry Cidade_Entry \"Caruaru\"", app.Tela);
                Assert.Contains("\"Não disponibilizamos entrega para o endereço informado.\"", app.Executar("tap Salvar_Button"));

                // Typing a new CEP replaces the fields of the refused address, and the number and
                // complement are typed again for the new one.
                var tela = Executar(app, "type Cep_Entry 50060010", "type Numero_Entry 45", "type Complemento_Entry Casa 2");
                Assert.Contains("Entry Logradouro_Entry \"Rua da Saudade\"", tela);
                Assert.Contains("\"Seu novo ENDEREÇO foi cadastrado com sucesso.\"", app.Executar("tap Salvar_Button"));
                // The list shows each address as street followed by number, read again after
                // reopening it from the menu.
                Assert.Contains("\"Rua da Saudade, 45\"", Executar(app, "answer Ok", "menu", "tap Meus endereços"));
            }
        }

        [Fact]
        public void BuscarCepPelaRua_OEscolhidoVoltaAoFormulario()
        {
            using (var app = new Aplicativo())
            {
                AbrirFormulario(app);
                // The search screen starts with the state set to PE and is searched by part of a
                // street name.
                var busca = Executar(app, "tap Não sei meu CEP", "type Logradouro_Entry Aurora", "tap Buscar CEP");
                Assert.Contains("Picker Estado_Picker \"PE\"", busca);
                // Result rows are numbered from zero and show the masked CEP next to the street.
                Assert.Contains("[1] \"50050-000\" \"Rua da Aurora\"", busca);

                // Choosing a row closes the search and fills the address form, including the
                // district, which the search row does not show.
                var tela = app.Executar("row Enderecos_ListView 1");
                Assert.StartsWith("== CadastroEndereco_Page", tela);
                Assert.Contains("Entry Cep_Entry \"50050-000\"", tela);
                Assert.Contains("Entry Bairro_Entry \"Boa Vista\"", tela);
            }
        }

        [Fact]
        public void BuscarCep_CidadeDeCepUnicoVoltaComOCepDaCidade()
        {
            using (var app = new Aplicativo())
            {
                AbrirFormulario(app);
                // The server sends the city's CEP as "53700-000".
                var tela = Executar(app, "tap Não sei meu CEP", "pick Cidade_Picker Itapissuma");
                Assert.Contains("Entry Cep_Entry \"53700-000\"", tela);
                Assert.Contains("Entry Cidade_Entry \"Itapissuma\"", tela);
            }
        }

        [Fact]
        public void MeusEnderecos_DefinePrincipalRemoveEAvisaQuandoNaoHa()
        {
            using (var app = new Aplicativo())
            {
                Entrar(app);
                // The logged-in person already has one address, at row 0.
                Assert.Contains("[0] \"Rua da Aurora, 325\" \"Boa Vista - Recife/PE\"", app.Executar("tap Meus endereços"));
                Assert.Contains("SHEET \"O que deseja fazer com o endereço: Rua da Aurora?\"", app.Executar("row Enderecos_ListView 0"));
                // Only the row's action sheet offers "Definir como principal". The result is
                // announced in an alert, which "answer Ok" closes before the next step.
                Assert.Contains("\"Endereço definido como principal.\"", app.Executar("answer Definir como principal"));

                // Deleting the only address leaves the list empty, so the success alert and the
                // empty-list message appear on the same screen.
                var tela = Executar(app, "answer Ok", "row Enderecos_ListView 0", "answer Excluir");
                Assert.Contains("\"Endereço EXCLUIDO com sucesso.\"", tela);
                Assert.Contains("\"Não há endereço cadastrado!\"", tela);
                Assert.DoesNotContain("Rua da Aurora, 325", tela);
            }
        }
    }
}
