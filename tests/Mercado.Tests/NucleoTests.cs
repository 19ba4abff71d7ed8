/*
 * Unit-tests the app's core helpers directly, with no UI host: JSON wrapping and unwrapping,
 * currency formatting, CPF, email and name checks, text-entry masks, cart bookkeeping, encryption
 * and local storage. Several of these helpers keep static state (the cart, the current culture,
 * environment variables that choose where data is stored). For that reason the assembly disables
 * parallel test runs, and each test that changes such state either resets it at the start or
 * restores it in a `finally` block.
 */
using Mercado;
using Mercado.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mercado.Tests
{
    /// <summary>
    /// As regras dos arquivos do núcleo em que os trabalhos do aplicativo se apoiam.
    /// </summary>
    public class NucleoTests
    {
        [Fact]
        public void JsonManager_EnviaORaizComOsNomesDoContratoELeSoOResult()
        {
            // The object is sent wrapped in a property named after the first argument. Its fields
            // use the contract's lower-camel names, in the order the expected string fixes.
            string corpo = JsonManager.PostSerialize("login", new DCLogin { Email = "ana@mail.com", Senha = "s", IdEmpresa = 94 }, typeof(DCLogin));
            Assert.Equal("{\"login\":{\"email\":\"ana@mail.com\",\"idEmpresa\":94,\"senha\":\"s\"}}", corpo);

            // Only the named property is read from the reply, and the list keeps accented text as
            // it was sent.
            var lista = (List<string>)JsonManager.DeserializeObject<List<string>>("{\"result\":[\"Ribeirão Preto\"]}", "result");
            Assert.Equal("Ribeirão Preto", Assert.Single(lista));
            // A `bool` result, even with a trailing newline, and a null reply both come back as
            // null.
            Assert.Null(JsonManager.DeserializeObject<bool>("{\"result\":true}\n", "result"));
            Assert.Null(JsonManager.DeserializeObject<List<string>>(null, "result"));
        }

        [Fact]
        public void Money_FormataDigitosComoCentavosELeEmPtBR()
        {
            // Sets the culture first, because formatting and parsing depend on the "." thousands
            // and "," decimal separators used in pt-BR.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            // Digits are read as cents: 123456 cents is 1234.56, shown as "R$ 1.234,56".
            Assert.Equal("R$ 1.234,56", Money.formatText("123456"));
            // Anything that is not a digit is dropped first. "R$ 0,5a0" keeps the digits 050,
            // which is 50 cents, shown as "R$ 0,50".
            Assert.Equal("R$ 0,50", Money.formatText("R$ 0,5a0"));
            Assert.Equal(1234.56m, Money.GetDecimal("R$ 1.234,56"));
            // An empty string parses to zero instead of throwing.
            Assert.Equal(0m, Money.GetDecimal(""));
        }

        [Fact]
        public void Cliente_ConfereCpfEmailENomeSemMascara()
        {
            // The two check digits must match the first nine digits. Changing the last digit makes
            // the number invalid, a repeated single digit is refused, and nine digits alone are
            // not enough.
            Assert.True(Cliente.IsCpf("111.444.777-35"));
            Assert.False(Cliente.IsCpf("111.444.777-36"));
            Assert.False(Cliente.IsCpf("111.111.111-11"));
            Assert.False(Cliente.IsCpf("111.444.777"));
            // `RemoveMask` keeps only the digits.
            Assert.Equal("11987654321", Cliente.RemoveMask("(11) 98765-4321"));
            Assert.True(Cliente.ValidaEnderecoEmail("ana@mail.com"));
            Assert.False(Cliente.ValidaEnderecoEmail("ana.mail.com"));
            Assert.True(Cliente.IsValidateNomeCompleto("Ana Maria"));
            // A single name is not accepted as a full name, while two words are.
            Assert.False(Cliente.IsValidateNomeCompleto("Ana"));
        }

        [Fact]
        public void Cliente_MascarasDeCpfCelularECartao()
        {
            Assert.Equal("111.444.777-35", Digitar(Cliente.MaskCPF, 14, "11144477735"));
            // A partial entry is masked only as far as it goes, so five digits get the first dot
            // but no dash.
            Assert.Equal("111.44", Digitar(Cliente.MaskCPF, 14, "11144"));
            Assert.Equal("(11) 98765-4321", Digitar(Cliente.Mask_TelefoneCelular, 15, "11987654321"));
            Assert.Equal("4111 1111 1111 1111", Digitar(Cliente.MaskNumeroCartao, 19, "4111111111111111"));
            Assert.Equal("12/29", Digitar(Cliente.MaskValidadeCartao, 5, "1229"));
        }

        /// <summary>
        /// Builds an `Entry` with the given maximum length and hooks the mask to `TextChanged`,
        /// then sets the text once. Setting `Text` raises the event, and the mask rewrites `Text`
        /// to the formatted value that is returned.
        /// </summary>
        static string Digitar(Func<Entry, TextChangedEventArgs, Entry> mascara, int maxLength, string texto)
        {
            var entry = new Entry { MaxLength = maxLength };
            entry.TextChanged += (s, e) => mascara(entry, e);
            entry.Text = texto;
            return entry.Text;
        }

        [Fact]
        public void ManagerCarrinho_SomaAtualizaERemoveTodasAsEntradasDoProduto()
        {
            // The cart is static, so it is reset before the test to keep earlier runs out of the
            // totals.
            ManagerCarrinho.StartProdutosAddsCarrinho();
            var arroz = new Produto("un", 2, 1, false) { Id = 7, Preco = 10m };
            var carne = new Produto("g", 750, 250, true) { Id = 8, Preco = 20m };
            Assert.True(ManagerCarrinho.AddProdutoCarrinho(arroz));
            Assert.True(ManagerCarrinho.AddProdutoCarrinho(carne));
            // A second product with an Id already in the cart is refused rather than added as
            // another line.
            Assert.False(ManagerCarrinho.AddProdutoCarrinho(new Produto("un", 3, 1, false) { Id = 7, Preco = 10m }));
            arroz.CalculaPrecoTotal();
            carne.CalculaPrecoTotal();
            // The expected sum is written as the two products' totals, 30 and 15, each computed by
            // `CalculaPrecoTotal` above.
            Assert.Equal(30m + 15m, ManagerCarrinho.GetPrecoTotalProduto_Carrinho());

            // Puts a second entry with Id 7 straight into the list, to check that removal takes
            // out every entry with that Id and not only the first one.
            ManagerCarrinho.produtoViewModel_Carrinho.Produtos.Insert(1, new Produto("un", 1, 1, false) { Id = 7 });
            ManagerCarrinho.RemoveProdutoCarrinho(7L);
            Assert.Equal(8, Assert.Single(ManagerCarrinho.produtoViewModel_Carrinho.Produtos).Id);
            Assert.False(ManagerCarrinho.IsProdutoCarrinho(7));
        }

        [Fact]
        public void Criptografia_DescriptografaOQueCriptografou()
        {
            // The encrypted text must differ from the input and decrypt back to exactly the same
            // card JSON.
            string cifrado = Criptografia.Criptografar("{\"NumeroCartao\":\"4111 1111 1111 1111\"}");
            Assert.NotEqual("{\"NumeroCartao\":\"4111 1111 1111 1111\"}", cifrado);
            Assert.Equal("{\"NumeroCartao\":\"4111 1111 1111 1111\"}", Criptografia.Descriptografar(cifrado));
        }

        [Fact]
        public void Storage_GuardaSenhaECartaoProtegidosEADataDoLogin()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "mercado-" + Guid.NewGuid());
            // Points local storage at a fresh temporary folder. The `finally` block unsets the
            // variable and deletes the folder.
            Environment.SetEnvironmentVariable("MERCADO_DADOS", pasta);
            try
            {
                // Stores a password the old way, in plain settings under `Senha_key`.
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Senha_key", "antiga");
                Assert.Equal("antiga", StorageUsuario.Senha);
                // Reading `StorageUsuario.Senha` returns the old value and removes the key from
                // plain settings, so the password no longer stays there.
                Assert.False(Plugin.Settings.CrossSettings.Current.Contains("Senha_key"));

                StorageCartao.Numero = "4111 1111 1111 1111";
                StorageCartao.DeletarDadosCartao();
                // Deleting the card data leaves the number as an empty string, not null.
                Assert.Equal("", StorageCartao.Numero);

                Assert.Equal(new DateTime(1990, 5, 20), StorageUsuario.GetDataOrDefault("1990-05-20T00:00:00"));
                // A blank date text gives `DataDefault` instead of throwing.
                Assert.Equal(StorageUsuario.DataDefault, StorageUsuario.GetDataOrDefault(" "));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MERCADO_DADOS", null);
                Directory.Delete(pasta, true);
            }
        }
    }
}
