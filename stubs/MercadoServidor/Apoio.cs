// Stand-in (not the real services) for the card-payment support service (ApoioService.svc/setPagamento) and for
// the public CEP search by street (ws/{uf}/{cidade}/{logradouro}/json/). The payment charges nothing.
using System.Globalization;
using System.Text.Json;

namespace MercadoServidor
{
    public partial class Estado
    {
        /// <summary>Decrypts "dados" with the app's own Criptografia, reads the card (EntidadeDadosCartaoCredito) and
        /// approves it when a number with a valid check digit, name, code and a not past MM/YY expiry are there; the approval is kept for the cart.</summary>
        public object SetPagamento(Requisicao r)
        {
            string numero = null, nome = null, validade = null, cv = null;
            int pedido = 0;
            decimal total = 0;
            try
            {
                using var doc = JsonDocument.Parse(Mercado.Criptografia.Descriptografar(r.Corpo.GetString()) ?? "");
                foreach (var p in doc.RootElement.EnumerateObject())
                    switch (p.Name.ToLowerInvariant())
                    {
                        case "numerocartao": numero = Texto(p.Value); break;
                        case "nomecartao": nome = Texto(p.Value); break;
                        case "validadecartao": validade = Texto(p.Value); break;
                        case "cv": cv = Texto(p.Value); break;
                        case "codpedido": pedido = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : 0; break;
                        case "totalliquido": total = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetDecimal() : 0; break;
                    }
            }
            catch (Exception)
            {
                return new { IsAprovado = false, Motivo = "Dados do cartão ilegíveis" };
            }

            string motivo = null;
            if (Digitos(numero).Length == 0) motivo = "Número do cartão não informado";
            else if (!Luhn(Digitos(numero))) motivo = "Número do cartão inválido";
            else if (string.IsNullOrWhiteSpace(nome)) motivo = "Nome do titular não informado";
            else if (string.IsNullOrWhiteSpace(cv)) motivo = "Código de segurança não informado";
            else if (!DateTime.TryParseExact((validade ?? "").Trim(), "MM/yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var mes))
                motivo = "Validade do cartão inválida";
            else if (mes.AddMonths(1) <= DateTime.Today) motivo = "Cartão vencido";
            if (motivo != null) return new { IsAprovado = false, Motivo = motivo };

            PagamentosAprovados[pedido] = total;
            return new { IsAprovado = true, Motivo = "Pagamento aprovado" };
        }

        /// <summary>The card number's check digit (mod 10), as an operator checks it before anything else.</summary>
        static bool Luhn(string d) => d.Reverse().Select((c, i) => (c - '0') * (i % 2 == 1 ? 2 : 1)).Sum(x => x > 9 ? x - 9 : x) % 10 == 0;

        static string Texto(JsonElement e) => e.ValueKind == JsonValueKind.String ? e.GetString() : null;

        /// <summary>Addresses of the table in that state and city whose street holds every word typed. Like the public
        /// service: an empty array when none matches, {"erro":true} when city or street has fewer than 3 letters.</summary>
        public object BuscaCep(string uf, string cidade, string logradouro)
        {
            if (cidade.Trim().Length < 3 || logradouro.Trim().Length < 3) return new { erro = true };
            return D.Logradouros.Where(l => Igual(l.Uf, uf) && Igual(l.Cidade, cidade) && Contem(l.Logradouro, logradouro)).Select(l => new
            {
                cep = CepFormatado(l.Cep), logradouro = l.Logradouro, complemento = l.Complemento ?? "", bairro = l.Bairro, localidade = l.Cidade, uf = l.Uf,
            }).ToList();
        }
    }
}
