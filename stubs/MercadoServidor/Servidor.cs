// Stand-in for the shop server (not the real one): starts Kestrel on 127.0.0.1 and routes the app's calls.
// Shop:    /{Servico}.svc/{metodo}  (GET with query, POST with {"<root>":value})  -> {"result":value}
// Payment: POST /ApoioService.svc/setPagamento  {"dados":"<base64 AES>"}        -> {"SetPagamentoResult":{...}}
// CEP:     GET /ws/{uf}/{cidade}/{logradouro}/json/                              -> bare JSON array
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace MercadoServidor
{
    public static class Servidor
    {
        /// <summary>Starts a server with a fresh state from dados.json (or the file MERCADO_SERVIDOR_DADOS names) at enderecoBase (e.g. "http://127.0.0.1:5080/").
        /// The caller stops and disposes the returned app.</summary>
        public static WebApplication Iniciar(string enderecoBase)
        {
            var uri = new Uri(enderecoBase.EndsWith("/") ? enderecoBase : enderecoBase + "/");
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.TryParse(uri.Host, out var ip) ? ip : IPAddress.Loopback, uri.Port));

            var estado = new Estado(Environment.GetEnvironmentVariable("MERCADO_SERVIDOR_DADOS") ?? Path.Combine(AppContext.BaseDirectory, "dados.json")) { Base = uri.AbsoluteUri };
            var metodos = estado.Metodos();

            var app = builder.Build();
            if (uri.AbsolutePath != "/") app.UsePathBase(uri.AbsolutePath.TrimEnd('/'));
            app.Run(contexto => Atender(contexto, estado, metodos));
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static async Task Atender(HttpContext contexto, Estado estado, Dictionary<string, Func<Requisicao, object>> metodos)
        {
            // "//Pedidos.svc/..." (the one path the app passes with a leading "/") is read as "/Pedidos.svc/..."
            var partes = (contexto.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            string corpo;
            using (var leitor = new StreamReader(contexto.Request.Body, Encoding.UTF8)) corpo = await leitor.ReadToEndAsync();
            var req = new Requisicao(contexto.Request.Query, corpo);
            contexto.Response.StatusCode = 200;

            if (partes.Length >= 2 && partes[0] == "img")
            {
                contexto.Response.ContentType = "image/png";
                await contexto.Response.Body.WriteAsync(Pixel);
                return;
            }
            if (partes.Length == 5 && partes[0] == "ws" && partes[4] == "json")
            {
                string resposta;
                lock (estado.Trava) resposta = Json(estado.BuscaCep(partes[1], partes[2], partes[3]));
                await Escrever(contexto, resposta);
                return;
            }
            if (partes.Length == 2 && partes[0] == "ApoioService.svc" && partes[1] == "setPagamento")
            {
                string resposta;
                lock (estado.Trava) resposta = "{\"SetPagamentoResult\":" + Json(estado.SetPagamento(req)) + "}";
                await Escrever(contexto, resposta);
                return;
            }

            var valor = "null";   // unknown methods and failures: a value the app reads as "could not load"
            if (partes.Length == 2 && metodos.TryGetValue(partes[0] + "/" + partes[1], out var metodo))
                lock (estado.Trava)
                    try { valor = Json(metodo(req)); } catch (Exception) { }
            await Escrever(contexto, "{\"result\":" + valor + "}");
        }

        static Task Escrever(HttpContext contexto, string texto)
        {
            contexto.Response.ContentType = "application/json; charset=utf-8";
            return contexto.Response.WriteAsync(texto, new UTF8Encoding(false));
        }

        // Default encoder: every non-ASCII character goes out as \uXXXX, so the client's text encoding never matters.
        static readonly JsonSerializerOptions Opcoes = new() { IncludeFields = true, Converters = { new DataSemFuso() } };
        public static string Json(object valor) => JsonSerializer.Serialize(valor, Opcoes);

        static readonly byte[] Pixel = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
    }

    /// <summary>Dates go out as the store's wall-clock time with no offset ("2025-03-10T14:30:00").</summary>
    class DataSemFuso : System.Text.Json.Serialization.JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) => r.GetDateTime();
        public override void Write(Utf8JsonWriter w, DateTime v, JsonSerializerOptions o) => w.WriteStringValue(v.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>One request: its query (values come unencoded, bools as True/False) and the value under the body's
    /// single root key, read leniently (numbers may come as strings, dates as "\/Date(ms-0300)\/").</summary>
    public class Requisicao
    {
        readonly IQueryCollection query;
        public readonly JsonElement Corpo;

        public Requisicao(IQueryCollection query, string corpo)
        {
            this.query = query;
            try
            {
                using var doc = JsonDocument.Parse(corpo);
                var raiz = doc.RootElement;
                if (raiz.ValueKind == JsonValueKind.Object)
                    foreach (var p in raiz.EnumerateObject()) { Corpo = p.Value.Clone(); break; }
            }
            catch (Exception) { }   // empty or "Erro PostSerialize": no body
        }

        public string Q(string chave) => query.TryGetValue(chave, out var v) ? v.ToString().Trim() : "";
        public int QInt(string chave) => int.TryParse(Q(chave), out var n) ? n : 0;
        public bool QBool(string chave) => bool.TryParse(Q(chave), out var b) && b;

        /// <summary>The body itself as a number (roots like {"codUsuario":"31775"} or {"codEndereco":12}).</summary>
        public int CorpoInt() => Int(Corpo);
        public int Int(string campo) => Int(Campo(campo));
        public long Long(string campo) => (long)Dec(campo);
        public decimal Dec(string campo) => Dec(Campo(campo));
        public string Str(string campo) => Campo(campo) is { ValueKind: JsonValueKind.String } e ? e.GetString() : Campo(campo) is { ValueKind: JsonValueKind.Number } n ? n.GetRawText() : null;
        public bool Bool(string campo) => Campo(campo) is var e && (e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.String && e.GetString() == "true"));

        /// <summary>DataContractJsonSerializer dates: "/Date(1741617005000-0300)/" is that instant at the -03:00 offset, read as
        /// the device's wall-clock time.</summary>
        public DateTime Data(string campo)
        {
            var s = Str(campo) ?? "";
            var m = System.Text.RegularExpressions.Regex.Match(s, @"Date\((-?\d+)([+-]\d{4})?\)");
            if (!m.Success) return DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : DateTime.MinValue;
            var instante = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(m.Groups[1].Value));
            if (!m.Groups[2].Success) return instante.LocalDateTime;
            var o = m.Groups[2].Value;
            var desvio = new TimeSpan(int.Parse(o[1..3]), int.Parse(o[3..5]), 0);
            return instante.ToOffset(o[0] == '-' ? -desvio : desvio).DateTime;
        }

        /// <summary>TimeSpan as DataContractJsonSerializer writes it: ISO 8601 duration ("PT14H30M").</summary>
        public TimeSpan Duracao(string campo)
        {
            try { return System.Xml.XmlConvert.ToTimeSpan(Str(campo) ?? "PT0S"); } catch (Exception) { return TimeSpan.Zero; }
        }

        JsonElement Campo(string campo)
        {
            if (Corpo.ValueKind != JsonValueKind.Object) return default;
            foreach (var p in Corpo.EnumerateObject())
                if (string.Equals(p.Name, campo, StringComparison.OrdinalIgnoreCase)) return p.Value;
            return default;
        }

        static int Int(JsonElement e) => (int)Dec(e);
        static decimal Dec(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Number => e.GetDecimal(),
            JsonValueKind.String => decimal.TryParse(e.GetString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0,
            _ => 0,
        };
    }
}
