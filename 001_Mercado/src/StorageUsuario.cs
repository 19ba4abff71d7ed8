/*
 * Persists the user's identity, contact data and preferences in the cross-platform settings store.
 * The password is the exception: it goes to secure storage through LerProtegido and
 * GravarProtegido. The birth date uses DataDefault as its unset marker. DataNascimento falls back
 * to it, GetDataOrDefault maps blank or unparsable text to it, and the two GetDataManager methods
 * turn it into an empty string or null.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using Xamarin.Essentials;

namespace Mercado
{

    public static class StorageUsuario
    {
        static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        #region Limitacao para clientes com cidade desatendida
        /// <summary>
        /// O cliente aceite Entrega em cidades não atendidas e/ou Retirada em loja.
        /// </summary>
        public static bool AceiteCidadesEntregaOuRetiradaEmLoja
        {
            get { return AppSettings.GetValueOrDefault("AceiteCidadesEntrega_key", false); }
            set { AppSettings.AddOrUpdateValue("AceiteCidadesEntrega_key", value); }
        }
        #endregion Limitacao para clientes com cidade desatendida

        #region Notification Push - OneSignal
        public static string AppIdOneSignal
        {
            get { return AppSettings.GetValueOrDefault("AppIdOneSignal_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("AppIdOneSignal_key", value); }
        }

        public static bool IsAppIdOneSignalSalvoNoServido
        {
            get { return AppSettings.GetValueOrDefault("IsAppIdOneSignalSalvoNoServido_key", false); }
            set { AppSettings.AddOrUpdateValue("IsAppIdOneSignalSalvoNoServido_key", value); }
        }
        #endregion Notification Push - OneSignal

        #region Autenticação Usuário
        public static string UserID
        {
            get { return AppSettings.GetValueOrDefault("UserID_key", ""); }
            set { AppSettings.AddOrUpdateValue("UserID_key", value); }
        }

        public static int GetUserId()
        {
            // UserID defaults to an empty string, so call this only after a numeric id is stored.
            // Empty or non-digit text makes Int32.Parse throw FormatException.
            return Int32.Parse(UserID);
        }

        public static string Login
        {
            get { return AppSettings.GetValueOrDefault("Login_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("Login_key", value); }
        }
        public static string Senha
        {
            // Stored in secure storage, not plain settings. LerProtegido moves a plain-settings
            // copy across when it finds one.
            get { return LerProtegido("Senha_key"); }
            set { GravarProtegido("Senha_key", value); }
        }

        private static string LerProtegido(string chave)
        {
            // Blocks on the async read. If secure storage has no entry but plain settings still
            // hold the key, the plain value is written to secure storage and the plain key is
            // removed, so later reads find it only in secure storage. If neither store has a
            // value, the result is an empty string.
            var valor = SecureStorage.GetAsync(chave).GetAwaiter().GetResult();
            if (valor == null && AppSettings.Contains(chave))
            {
                valor = AppSettings.GetValueOrDefault(chave, string.Empty);
                GravarProtegido(chave, valor);
            }
            return valor ?? string.Empty;
        }

        private static void GravarProtegido(string chave, string valor)
        {
            // Null deletes the secure entry, and any other value, including an empty string, is
            // stored. The plain-settings key is removed in both cases so the value exists in only
            // one place.
            if (valor == null)
                SecureStorage.Remove(chave);
            else
                SecureStorage.SetAsync(chave, valor).GetAwaiter().GetResult();
            AppSettings.Remove(chave);
        }
        #endregion CAMPOS DE CADASTRO E AUTENTICAÇÃO USUÁRIO

        #region Informações do Usuário
        public static string Cpf
        {
            get { return AppSettings.GetValueOrDefault("Cpf_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("Cpf_key", value); }
        }

        public static string NomeCompleto
        {
            get { return AppSettings.GetValueOrDefault("NomeCompleto_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("NomeCompleto_key", value); }
        }

        public static DateTime DataNascimento
        {
            get { return AppSettings.GetValueOrDefault("DataNascimento_key", DataDefault); }
            set { AppSettings.AddOrUpdateValue("DataNascimento_key", value); }
        }

        /// <summary>
        /// Marks an unset birth date. A real birth date equal to this value cannot be told apart
        /// from unset.
        /// </summary>
        public static readonly DateTime DataDefault = new DateTime(2000, 1, 1);

        public static string GetDataManagerDefault()
        {
            // Compares only the date part, so a stored value on DataDefault's day at any time
            // still counts as unset and gives an empty string. Any other date is formatted with
            // the current culture's short date pattern.
            if (DataNascimento.Date == DataDefault)
                return string.Empty;
            else
                return DataNascimento.ToShortDateString();
        }

        public static string GetDataManagerDefaultNull()
        {
            // Uses the same test as GetDataManagerDefault, but unset gives null instead of an
            // empty string.
            if (DataNascimento.Date == DataDefault)
                return null;
            else
                return DataNascimento.ToShortDateString();
        }

        /// <summary>
        /// Null, whitespace or unreadable input gives the default date; other text is the date it
        /// holds.
        /// </summary>
        public static DateTime GetDataOrDefault(string data)
        {
            if (data == null)
            {
                return DataDefault.Date;
            }
            else if (data.Trim().Length == 0)
            {
                return DataDefault.Date;
            }
            else
            {
                // TryParse uses the current culture. The time part is dropped, so text with a date
                // followed by 14:30 returns that day at midnight, while text such as "abc" returns
                // DataDefault.
                return DateTime.TryParse(data, out DateTime dataNascimento) ? dataNascimento.Date : DataDefault.Date;
            }
        }


        public static string TelefoneCelular
        {
            get { return AppSettings.GetValueOrDefault("TelefoneCelular_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("TelefoneCelular_key", value); }
        }

        public static string TelefoneFixo
        {
            get { return AppSettings.GetValueOrDefault("TelefoneFixo_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("TelefoneFixo_key", value); }
        }

        public static string CEP
        {
            get { return AppSettings.GetValueOrDefault("CEP_key", string.Empty); }
            set { AppSettings.AddOrUpdateValue("CEP_key", value); }
        }

        public static bool IsReceberEmails
        {
            // Defaults to true, so users count as opted in until false is written.
            get { return AppSettings.GetValueOrDefault("IsReceberEmails_key", true); }
            set { AppSettings.AddOrUpdateValue("IsReceberEmails_key", value); }
        }
        #endregion Informações do Usuário
    }
}
