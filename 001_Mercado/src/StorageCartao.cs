/*
 * Stores card data: the number in platform secure storage, and the holder name, expiry and
 * save-data flag in plain settings. LerProtegido and GravarProtegido move a number found only in
 * plain settings into secure storage on first read.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Mercado
{
    public static class StorageCartao
    {

        static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        public static void DeletarDadosCartao()
        {
            // Writes empty strings rather than removing keys. For Numero this stores an empty
            // secure entry, because only null deletes it.
            Numero = "";
            NomeTitular = "";
            DataValidade = "";
        }

        #region Cartao
        public static bool IsSalvarDados
        {
            get { return AppSettings.GetValueOrDefault("IsSalvarDadosCartao_key", false); }
            set { AppSettings.AddOrUpdateValue("IsSalvarDadosCartao_key", value); }
        }

        public static string Numero
        {
            get { return LerProtegido("NumeroCartao_key"); }
            set { GravarProtegido("NumeroCartao_key", value); }
        }

        private static string LerProtegido(string chave)
        {
            // Blocks on the async read. A value present only in plain settings is copied to secure
            // storage and removed from plain settings. If neither store has a value, the result is
            // an empty string.
            var valor = SecureStorage.GetAsync(chave).GetAwaiter().GetResult();
            if (valor == null && AppSettings.Contains(chave))
            {
                valor = AppSettings.GetValueOrDefault(chave, "");
                GravarProtegido(chave, valor);
            }
            return valor ?? "";
        }

        private static void GravarProtegido(string chave, string valor)
        {
            // Null removes the secure entry and any other value overwrites it. The plain key is
            // removed either way.
            if (valor == null)
                SecureStorage.Remove(chave);
            else
                SecureStorage.SetAsync(chave, valor).GetAwaiter().GetResult();
            AppSettings.Remove(chave);
        }

        public static string NomeTitular
        {
            get { return AppSettings.GetValueOrDefault("NomeTitular_key", ""); }
            set { AppSettings.AddOrUpdateValue("NomeTitular_key", value); }
        }

        public static string DataValidade
        {
            get { return AppSettings.GetValueOrDefault("DataValidadeCartao_key", ""); }
            set { AppSettings.AddOrUpdateValue("DataValidadeCartao_key", value); }
        }
        #endregion Cartao
    }
}
