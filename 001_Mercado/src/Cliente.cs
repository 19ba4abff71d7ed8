/*
 * Holds client records exchanged with the server as JSON, plus static helpers for entry forms: CPF
 * check-digit validation, live input masks for Xamarin.Forms Entry fields, mask removal, and name
 * and e-mail checks. The masks are meant to run from an Entry's TextChanged handler. Each mask
 * rewrites Entry.Text, which raises TextChanged again, and the Text != formatted comparison ends
 * that second pass because reformatting an already formatted string gives the same string.
 * Newtonsoft.Json handles serialization in both directions.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Mercado
{
    /// <summary>
    /// Newtonsoft.Json honours DataContract, so only the DataMember properties are written, under
    /// the snake_case names given. These names must match the server's field names.
    /// </summary>
    [DataContract]
    class Cliente
    {
        /// <summary>
        /// These are relative service paths; no base address is added here.
        /// </summary>
        public static string UrlCadastrarPessoa = "Pessoas.svc/cadastrarPessoaFisica";
        public static string UrlisExisteCadastroPessoaComEsse_CPF = "Pessoas.svc/isExisteCadastroPessoaComEsse_CPF";
        public static string UrlisExisteCadastroPessoaComEsse_Email = "Pessoas.svc/isExisteCadastroPessoaComEsse_Email";
        public static string UrlCadastrarAtualizar = "Pessoas.svc/atualizar";
        public static string UrlClienteParticiparClube = "Pessoas.svc/clienteParticiparClube";

        public static string UrlGetPessoa = "Pessoas.svc/getPessoa";
        public static string UrlRemovePessoa = "Pessoas.svc/remover";

        [DataMember(Name = "id")]
        public string id { get; set; }
        [DataMember(Name = "id_empresa")]
        public int IdEmpresa { get; set; }
        [DataMember(Name = "cpf")]
        public string Cpf { get; set; }
        [DataMember(Name = "nome")]
        public string NomeCompleto { get; set; }
        /// <summary>
        /// The birth date travels as text under data_nascimento. The DateTime below is excluded
        /// from JSON by JsonIgnore and has no DataMember.
        /// </summary>
        [DataMember(Name = "data_nascimento")]
        public string data { get; set; }
        [JsonIgnore]
        public DateTime dataNascimento { get; set; }
        [DataMember(Name = "tel_celular")]
        public string TelefoneCelular { get; set; }
        [DataMember(Name = "tel_fixo")]
        public string TelefoneFixo { get; set; }
        [DataMember(Name = "email")]
        public string Email { get; set; }
        [DataMember(Name = "senha")]
        public string Senha { get; set; }
        [DataMember(Name = "is_receber_publicidade")]
        public bool IsReceberEmails { get; set; }
        [DataMember(Name = "status")]
        public short Status { get; set; }

        public string GetJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Rejects the listed sequences first and strips mask characters. It then requires exactly
        /// 11 characters, recomputes both check digits from the first nine, and compares them with
        /// the last two.
        /// </summary>
        public static bool IsCpf(string cpf)
        {
            if (IsCpfIgualValues(cpf) == false)
            {
                return false;
            }

            // These are the weights for the first check digit, which uses nine digits, and for the
            // second, which uses those nine plus the first check digit.
            int[] multiplicador1 = new int[9] { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = new int[10] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            cpf = RemoveMask(cpf.Trim());
            cpf = cpf.Replace(".", "").Replace("-", "");
            if (cpf.Length != 11)
                return false;

            string tempCpf = cpf.Substring(0, 9);
            int soma = 0;
            int resto;
            for (int i = 0; i < 9; i++)
            {
                // A non-digit character here makes int.Parse throw FormatException instead of
                // returning false.
                soma += int.Parse(tempCpf[i].ToString()) * multiplicador1[i];
            }
            // A remainder below 2 gives digit 0; otherwise the digit is 11 minus the remainder.
            // Example: for 111444777 the weighted sum is 162, 162 % 11 = 8, and the digit is 11 -
            // 8 = 3.
            resto = soma % 11;
            if (resto < 2)
            {
                resto = 0;
            }
            else
            {
                resto = 11 - resto;
            }
            string digito = resto.ToString();
            tempCpf = tempCpf + digito;
            soma = 0;
            for (int i = 0; i < 10; i++)
            {
                soma += int.Parse(tempCpf[i].ToString()) * multiplicador2[i];
            }
            // For 1114447773 the second sum is 204, 204 % 11 = 6, and the digit is 5. So
            // 111.444.777-35 passes because it ends with "35".
            resto = soma % 11;
            if (resto < 2)
            {
                resto = 0;
            }
            else
            {
                resto = 11 - resto;
            }
            digito += resto.ToString();
            // cpf has exactly 11 characters here, so EndsWith compares the two computed digits
            // with the last two characters.
            return cpf.EndsWith(digito);

        }

        /// <summary>
        /// Returns false for eleven equal digits and for one fixed sequence, whatever their check
        /// digits. Mask characters are removed first, so "111.111.111-11" is caught too.
        /// </summary>
        private static bool IsCpfIgualValues(string value)
        {
            switch (RemoveMask(value))
            {
                case "00000000000":
                    {
                        return false;
                    }
                case "11111111111":
                    {
                        return false;
                    }
                case "22222222222":
                    {
                        return false;
                    }
                case "33333333333":
                    {
                        return false;
                    }
                case "44444444444":
                    {
                        return false;
                    }
                case "55555555555":
                    {
                        return false;
                    }
                case "66666666666":
                    {
                        return false;
                    }
                case "77777777777":
                    {
                        return false;
                    }
                case "88888888888":
                    {
                        return false;
                    }
                case "99999999999":
                    {
                        return false;
                    }
                case "12345678909":
                    {
                        return false;
                    }
                default:
                    {
                        return true;
                    }
            }

        }

        /// <summary>
        /// Formats a CPF while typing. Non-digits are stripped, and the digits are space-padded and
        /// cut to MaxLength so the fixed Insert positions exist. Dots and the hyphen are then
        /// inserted, and trailing spaces and separators are trimmed, so "1234" becomes "123.4".
        /// MaxLength must be at least 9 or the last Insert throws.
        /// </summary>
        public static Entry MaskCPF(Entry Cpf_Entry, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var digitos = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                digitos = digitos.PadRight(Cpf_Entry.MaxLength);
                if (digitos.Length > Cpf_Entry.MaxLength)
                {
                    digitos = digitos.Remove(Cpf_Entry.MaxLength);
                }

                digitos = digitos.Insert(3, ".").Insert(7, ".").Insert(11, "-").TrimEnd(' ', '.', '-');


                if (Cpf_Entry.Text != digitos)
                {
                    Cpf_Entry.Text = digitos;
                }
            }

            return Cpf_Entry;
        }

        /// <summary>
        /// Uses the same pad, insert and trim steps: "0102" becomes "01/02" and "01021990" becomes
        /// "01/02/1990".
        /// </summary>
        public static Entry Mask_DataAniversario(Entry DataAniversario_Entry, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var digitos = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                digitos = digitos.PadRight(DataAniversario_Entry.MaxLength);
                if (digitos.Length > DataAniversario_Entry.MaxLength)
                {
                    digitos = digitos.Remove(DataAniversario_Entry.MaxLength);
                }

                digitos = digitos.Insert(2, "/").Insert(5, "/").TrimEnd(' ', '/', '/');


                if (DataAniversario_Entry.Text != digitos)
                {
                    DataAniversario_Entry.Text = digitos;
                }
            }

            return DataAniversario_Entry;
        }

        /// <summary>
        /// Each Insert position counts the characters inserted before it. With a large enough
        /// MaxLength, "11987654321" becomes "(11) 98765-4321".
        /// </summary>
        public static Entry Mask_TelefoneCelular(Entry Telefone_Entry, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var phoneNumber = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                phoneNumber = phoneNumber.PadRight(Telefone_Entry.MaxLength);
                if (phoneNumber.Length > Telefone_Entry.MaxLength)
                {
                    phoneNumber = phoneNumber.Remove(Telefone_Entry.MaxLength);
                }

                phoneNumber = phoneNumber.Insert(0, "(").Insert(3, ")").Insert(4, " ").Insert(10, "-").TrimEnd('(',' ', ')', '-');


                if (Telefone_Entry.Text != phoneNumber)
                {
                    Telefone_Entry.Text = phoneNumber;
                }
            }

            return Telefone_Entry;
        }

        /// <summary>
        /// Differs from the mobile mask only in the hyphen position, index 9 instead of 10, so
        /// "1133334444" becomes "(11) 3333-4444".
        /// </summary>
        public static Entry Mask_TelefoneFixo(Entry Telefone_Entry, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var phoneNumber = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                phoneNumber = phoneNumber.PadRight(Telefone_Entry.MaxLength);
                if (phoneNumber.Length > Telefone_Entry.MaxLength)
                {
                    phoneNumber = phoneNumber.Remove(Telefone_Entry.MaxLength);
                }

                phoneNumber = phoneNumber.Insert(0, "(").Insert(3, ")").Insert(4, " ").Insert(9, "-").TrimEnd('(', ' ', ')', '-');


                if (Telefone_Entry.Text != phoneNumber)
                {
                    Telefone_Entry.Text = phoneNumber;
                }
            }

            return Telefone_Entry;
        }

        /// <summary>
        /// Groups the digits in fours separated by spaces, so "1234567812345678" becomes "1234 5678
        /// 1234 5678". The Insert at 19 starts a fifth group for longer input.
        /// </summary>
        public static Entry MaskNumeroCartao(Entry NumeroCartao_Entry, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var digitos = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                digitos = digitos.PadRight(NumeroCartao_Entry.MaxLength);
                if (digitos.Length > NumeroCartao_Entry.MaxLength)
                {
                    digitos = digitos.Remove(NumeroCartao_Entry.MaxLength);
                }

                digitos = digitos.Insert(4, " ").Insert(9, " ").Insert(14, " ").Insert(19, " ").TrimEnd(' ',' ', ' ', ' ');

                if (NumeroCartao_Entry.Text != digitos)
                {
                    NumeroCartao_Entry.Text = digitos;
                }
            }

            return NumeroCartao_Entry;
        }

        /// <summary>
        /// Formats a card expiry so that "1226" becomes "12/26".
        /// </summary>
        public static Entry MaskValidadeCartao(Entry ValidadeCartao_Entry, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var digitos = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                digitos = digitos.PadRight(ValidadeCartao_Entry.MaxLength);
                if (digitos.Length > ValidadeCartao_Entry.MaxLength)
                {
                    digitos = digitos.Remove(ValidadeCartao_Entry.MaxLength);
                }

                digitos = digitos.Insert(2, "/").TrimEnd(' ', '/');

                if (ValidadeCartao_Entry.Text != digitos)
                {
                    ValidadeCartao_Entry.Text = digitos;
                }
            }

            return ValidadeCartao_Entry;
        }

        /// <summary>
        /// Keeps digits only, with no padding or length cut.
        /// </summary>
        public static Entry MaskSomenteNumeros(Entry Campo_Entry, TextChangedEventArgs e)
        {
            if (e.NewTextValue != e.OldTextValue)
            {
                var digitos = Regex.Replace(e.NewTextValue, "[^0-9]", "");

                if (Campo_Entry.Text != digitos)
                {
                    Campo_Entry.Text = digitos;
                }
            }

            return Campo_Entry;
        }

        /// <summary>
        /// Null becomes an empty string. Otherwise parentheses, spaces, hyphens and dots are
        /// removed and the result is trimmed, so "(11) 98765-4321" gives "11987654321".
        /// </summary>
        public static string RemoveMask(string value)
        {
            string[] mascaras = new string[] { "(", ")", " ", "-", "." };

            if (value != null)
            {
                if (value.Length > 0)
                {
                    for (int i = 0; i < mascaras.Length; i++)
                    {
                        value = value.Replace(mascaras[i], "");
                    }
                }
            }
            else
                return String.Empty;

            return value.Trim();
        }

        /// <summary>
        /// After trimming, there must be a space and a second word of at least two characters, so
        /// "Ana Li" passes and "Ana L" fails. The split is on single spaces, so a double space
        /// gives an empty second element and fails too.
        /// </summary>
        public static bool IsValidateNomeCompleto(string nomeCompleto)
        {
            if (nomeCompleto.Trim().Contains(" ") && nomeCompleto.Trim().Split(' ')[1].Length >= 2)
            { return true; }
            return false;
        }

        public static bool ValidaEnderecoEmail(string enderecoEmail)
        {
            try
            {
                String expressao;
                expressao = @"^[^@\s]+@[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)*\.[a-zA-Z]{2,}$";

                if (Regex.IsMatch(enderecoEmail, expressao))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Expects the DataMember names. The JsonIgnore property dataNascimento is not filled from
        /// JSON.
        /// </summary>
        public static Cliente GetClienteFromJsonString(string json)
        {
            return JsonConvert.DeserializeObject<Cliente>(json);
        }
    }
}
