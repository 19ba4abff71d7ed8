/*
 * Holds the store's identity and web settings: ids, name, phones and base site URL, read from the
 * settings store with built-in defaults. It also holds compiled constants and a default address
 * serialized to JSON. Storage builds its path-based link URLs from SiteUrl and falls back to
 * enderecoEmpresaDefault for the company address.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Collections.Generic;

namespace Mercado
{
    public static class StorageEmpresa
    {
        #region OneSignal - Push
        public static string AppIdOneSignal
        {
            // Returns a compiled-in string and has no setter. By contrast,
            // StorageUsuario.AppIdOneSignal is read from settings.
            get
            {
                return "YOUR_ONESIGNAL_APP_ID";
            }
        }
        #endregion OneSignal - Push

        #region Identificacao da Loja
        public static bool IsDepartamentosEspecifico
        {
            // Constant false with no setter.
            get { return false; }
        }

        public static int IdEmpresa
        {
            // IdEmpresa and IdFilial both default to 94 when their keys are unset.
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("IdEmpresa_key", 94); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("IdEmpresa_key", value); }
        }

        public static int IdFilial
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("IdFilial_key", 94); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("IdFilial_key", value); }
        }

        public static string NomeLoja
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("NomeLoja_key", "Calvazo Supermercados"); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("NomeLoja_key", value); }
        }

        public static string TelefoneLoja
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("TelefoneLoja_key", "430000000"); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("TelefoneLoja_key", value); }
        }

        public static string TelefoneCelularLoja
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("TelefoneCelularLoja_key", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("TelefoneCelularLoja_key", value); }
        }

        public static string SiteUrl
        {
            // Changing this value changes every path-based link in Storage on its next read.
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("SiteUrl_key", "https://calvazo.velviro.com.br"); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("SiteUrl_key", value); }
        }

        /// <summary>
        /// A plain static field that is not persisted, so a runtime assignment lasts only for the
        /// running process.
        /// </summary>
        public static string CaminhoImagemLogo = "logo.jpg";

        /// <summary>
        /// Serialized once, when the type's static fields initialize. Its Uf makes Storage.Difuso
        /// return 0 when no company address has been saved.
        /// </summary>
        public static readonly string enderecoEmpresaDefault =
           Endereco.GetJsonStringFromEndereco(new Endereco
           {
               Id = 70402,
               Cep = "00000-000",
               Logradouro = "Avenida Exemplo",
               Numero = "100",
               Bairro = "Centro",
               Complemento = "Comercio",
               Localidade = "Cidade Exemplo",
               Uf = "PR"
           }
            );
        #endregion
    }
}
