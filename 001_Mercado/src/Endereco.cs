/*
 * Models a postal address for display bindings and JSON round-trips, plus CEP helpers: a lookup
 * URL template, a typing mask and a house-number check. The read-only string properties combine
 * the stored fields into display formats. string.Format renders null fields as empty text.
 */
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Mercado
{
    class Endereco
    {
        /// <summary>
        /// string.Format puts the CEP in place of {0}.
        /// </summary>
        public static string url = "https://viacep.com.br/ws/{0}/json/";
        /// <summary>
        /// CEP search by address: {0} state, {1} city, {2} street. The service's address is the setting
        /// MERCADO_CEP, else the shop server's "ws/".
        /// </summary>
        public static string url_BuscaCEPporLogradouro
        {
            // TrimEnd('/') keeps a single slash between the server address and "ws/", whether or
            // not UrlServidor ends with one.
            get { return (System.Environment.GetEnvironmentVariable("MERCADO_CEP") ?? BaseServer.UrlServidor.TrimEnd('/') + "/ws/") + "{0}/{1}/{2}/json/"; }
        }

        public int Id { get; set; }
        public string Cep { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Localidade { get; set; }
        public string Uf { get; set; }
        public bool IsEnderecoPrincipal { get; set; }

        public string CepLogradouro
        {
            get
            {
                return string.Format("Cep: {0} - {1}", Cep, Logradouro);
            }

        }

        public string LogradouroNumero
        {
            get
            {
                return string.Format("{0}, {1}", Logradouro, Numero);
            }
        }

        public string LogradouroNumeroBairro
        {
            get
            {
                return string.Format("{0}, {1} - {2}", Logradouro, Numero, Bairro);
            }
        }

        public string LogradouroNumeroBairroCidadeEstado
        {
            get
            {
                return string.Format("{0}, {1} - {2}, {3}-{4}", Logradouro, Numero, Bairro, Localidade, Uf);
            }
        }

        public string BairroCidadeEstado
        {
            get
            {
                return string.Format("{0} - {1}/{2}", Bairro, Localidade, Uf);
            }
        }

        /// <summary>
        /// Only an exactly empty Complemento drops the "- Complemento" suffix. Trim then removes
        /// the trailing space left behind.
        /// </summary>
        public string BairroComplemento
        {
            get
            {
                return string.Format("{0} {1}", Bairro, (Complemento != string.Empty ? string.Format("- {0}", Complemento) : "")).Trim();
            }
        }


        /// <summary>
        /// Returns a Color rather than a bool so it can be bound directly: green marks the main
        /// address and white marks the others.
        /// </summary>
        public Color IsPrincipal
        {
            get
            {
                if (!IsEnderecoPrincipal) return Color.White;
                return Color.Green;
            }
        }

        /// <summary>
        /// Shows the Complemento in parentheses unless it is an empty string; Trim removes the
        /// trailing space when it is left out.
        /// </summary>
        public string EnderecoAll
        {
            get
            {
                return string.Format("{0}, {1} - {2} {3}",
                    Logradouro, Numero, Bairro, (Complemento != string.Empty ? string.Format("({0})", Complemento) : "")).Trim();
            }
        }

        public string GetJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Serializes the given address to JSON.
        /// </summary>
        public static string GetJsonStringFromEndereco(Endereco endereco)
        {
            return JsonConvert.SerializeObject(endereco);
        }

        public static Endereco GetEnderecoFromJsonString(string json)
        {
            return JsonConvert.DeserializeObject<Endereco>(json);
        }

        /// <summary>
        /// Used for an array of addresses. Newtonsoft.Json matches property names to JSON keys
        /// case-insensitively.
        /// </summary>
        public static System.Collections.Generic.List<Endereco> GetListEnderecoFromJsonString(string json)
        {
            return JsonConvert.DeserializeObject<System.Collections.Generic.List<Endereco>>(json);

        }

        /// <summary>
        /// Only the first character is tested. "12A" passes, while "S/N", blank and whitespace-only
        /// values fail. A leading space also fails, because numero itself is not trimmed before
        /// indexing.
        /// </summary>
        public static bool ValidaCampoNumero(string numero)
        {
            var pNumero = 0;
            if (numero.Trim() != string.Empty)
            {
                return int.TryParse(numero[0].ToString(), out pNumero);
            }
            return false;
        }

        /// <summary>
        /// Uses the same pad, insert and trim steps as the Cliente masks, so "01310100" becomes
        /// "01310-100". MaxLength must be at least 5 for the Insert.
        /// </summary>
        public static Entry Mask_Cep(Entry Cep_Entry, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var digitos = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                digitos = digitos.PadRight(Cep_Entry.MaxLength);
                if (digitos.Length > Cep_Entry.MaxLength)
                {
                    digitos = digitos.Remove(Cep_Entry.MaxLength);
                }

                digitos = digitos.Insert(5, "-").TrimEnd(' ', '-');


                if (Cep_Entry.Text != digitos)
                {
                    Cep_Entry.Text = digitos;
                }
            }

            return Cep_Entry;
        }
    }
}
