/*
 * Exposes app-wide settings as static properties that read and write the cross-platform settings
 * store under fixed string keys, each with its own default for a key never written.
 * CodigoDepartamento and the link properties are computed on every read and are not stored.
 * GetDefaultBackgroundCor1ou2 checks IdEmpresaPrincipal against LojasUsaColor1IdEmpresas to pick a
 * Stylesheet color. Difuso parses EnderecoEmpresaJson, which falls back to StorageEmpresa's
 * default address, to get an hour offset. The key string is what persists, so renaming a property
 * keeps saved data but changing a key string loses it.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;

namespace Mercado
{
    public static class Storage
    {
        /// <summary>
        /// Returns the same object as CrossSettings.Current, which several properties call
        /// directly, so both forms reach one store.
        /// </summary>
        static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        #region CategoriaApp
        public static string TesteString
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("Farra_key", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Farra_key", value); }
        }

        /// <summary>
        /// Not stored: this always returns 0 and has no setter.
        /// </summary>
        public static int CodigoDepartamento { get { return 0; } }

        public static int ControlaEntregaRetirada
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("controlaEntregaRetirada_key", 0); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("controlaEntregaRetirada_key", value); }
        }

        #endregion CategoriaApp

        #region Clube da Empresa
        public static bool IsClubeDaEmpresaAtivo
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("IsClubeDaEmpresaAtivo_key", false); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("IsClubeDaEmpresaAtivo_key", value); }
        }

        public static string NomeDoClubeDaEmpresa
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("NomeDoClubeDaEmpresa_key", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("NomeDoClubeDaEmpresa_key", value); }
        }

        public static string FrasePromocionalClubeDaEmpresa
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("FrasePromocionalClubeDaEmpresa_key", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("FrasePromocionalClubeDaEmpresa_key", value); }
        }

        public static bool IsUsuarioParticipaClube
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("IsUsuarioParticipaClube_key", false); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("IsUsuarioParticipaClube_key", value); }
        }

        /// <summary>
        /// Uses the key IsMensagemParticipaClube_key, which does not match the property name. Saved
        /// values live under that key.
        /// </summary>
        public static bool IsMostrouMensagemParticipaClube
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("IsMensagemParticipaClube_key", false); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("IsMensagemParticipaClube_key", value); }
        }
        #endregion Clube da Empresa

        #region Limite entregas por Regiao
        public static bool IsLimiteEntregaPorRegiao
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("isLimiteEntregaPorRegiao_key", false); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("isLimiteEntregaPorRegiao_key", value); }
        }
        #endregion Limite entregas por Regiao

        #region Cor - Telas
        /// <summary>
        /// Retorna a Cor Default do Background conforme a empresa principal.
        /// </summary>
        public static System.Drawing.Color GetDefaultBackgroundCor1ou2()
        {
            // Linear scan where the first id equal to IdEmpresaPrincipal returns the first color.
            // With IdEmpresaPrincipal 11 the loop matches at index 2 and returns
            // DefaultBackgroundColor. With the unset default of 0 nothing matches, and
            // DefaultBackgroundColor2 is returned.
            for (int i = 0; i < LojasUsaColor1IdEmpresas.Length; i++)
            {
                if (LojasUsaColor1IdEmpresas[i] == Storage.IdEmpresaPrincipal)
                    return Stylesheet.DefaultBackgroundColor;
            }
            return Stylesheet.DefaultBackgroundColor2;
        }
        #endregion Cor - Telas

        #region Diferenciação entre Horário de Verão entre Norte e demais estados do Brasil
        /**
         * Diferença em horas em relação ao horário de Brasília, conforme o estado (UF) cadastrado
         * no endereço da empresa.
         */
        public static int Difuso
        {
            get
            {
                // Parses the stored address JSON on every read, and Uf is upper-cased so lowercase
                // entries match. For example, "ac" becomes "AC" and gives -2, "MT" gives -1, and
                // the default address's "PR" falls to 0. ToUpper is called on Uf directly, so Uf
                // must be non-null.
                var endereco = Endereco.GetEnderecoFromJsonString(Storage.EnderecoEmpresaJson);
                var estado = endereco.Uf.ToUpper();

                switch (estado)
                {
                    case "AC":
                        return -2;

                    case "MS":
                    case "MT":
                    case "AM":
                    case "RO":
                    case "RR":
                        return -1;

                    default:
                        return 0;
                }
            }
        }
        #endregion Diferenciação entre Horário de Verão entre Norte e demais estados do Brasil

        /// <summary>
        /// A public mutable array read by GetDefaultBackgroundCor1ou2. Adding an id here switches
        /// that company to DefaultBackgroundColor.
        /// </summary>
        public static int[] LojasUsaColor1IdEmpresas = new int[] {
            3, //IdEmpresa Teste
            4,
            11,
            13,
            16,
            31,
            39
            };

        #region PaginaApresentacaoPrimeiroUsoDoApp
        public static bool IsApresentacao
        {
            // Defaults to true, so a fresh install reads true until false is written.
            // IsMensagemTempoVidaPedidoAceite follows the same rule.
            get { return AppSettings.GetValueOrDefault("IsApresentacaoInicial_key", true); }
            set { AppSettings.AddOrUpdateValue("IsApresentacaoInicial_key", value); }
        }

        public static bool IsMensagemTempoVidaPedidoAceite
        {
            get { return AppSettings.GetValueOrDefault("IsMsgTempVidaPedidoAceite_key", true); }
            set { AppSettings.AddOrUpdateValue("IsMsgTempVidaPedidoAceite_key", value); }
        }
        #endregion PaginaApresentacaoPrimeiroUsoDoApp

        #region EmpresaPrincipal e Lojas/Filiais
        public static int IdEmpresaPrincipal
        {
            // Defaults to 0 when unset, and 0 matches no entry in LojasUsaColor1IdEmpresas.
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("IdEmpresaPrincipal_key", 0); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("IdEmpresaPrincipal_key", value); }
        }

        public static bool IsFilials
        {
            get { return AppSettings.GetValueOrDefault("IsFilials_key", false); }
            set { AppSettings.AddOrUpdateValue("IsFilials_key", value); }
        }

        public static string EnderecoEmpresaJson
        {
            // When nothing is saved, this returns the JSON from
            // StorageEmpresa.enderecoEmpresaDefault, so Difuso always has an address to parse.
            get { return AppSettings.GetValueOrDefault("EnderecoEmpresaJson_key", StorageEmpresa.enderecoEmpresaDefault); }
            set { AppSettings.AddOrUpdateValue("EnderecoEmpresaJson_key", value); }
        }
        #endregion EmpresaPrincipal e Lojas/Filiais

        #region Caminhos de links
        public static string RecuperaSenha_Url
        {
            // Built from StorageEmpresa.SiteUrl on every read, so a changed SiteUrl applies to
            // this link and the next three at once.
            get { return StorageEmpresa.SiteUrl + "/User/RecuperacaoSenha"; }
        }

        public static string ComoFunciona_Url
        {
            get { return StorageEmpresa.SiteUrl + "/Home/ComoFunciona"; }
        }

        public static string OndeEstamos_Url
        {
            get { return StorageEmpresa.SiteUrl + "/Home/OndeEstamos"; }
        }

        public static string QuemSomos_Url
        {
            get { return StorageEmpresa.SiteUrl + "/Home/About"; }
        }

        public static string TermosUso_Url
        {
            // Unlike the links above, this one and Privacidade_Url are fixed absolute strings that
            // do not follow SiteUrl.
            get { return "https://velviro.com.br/Home/Termos"; }
        }

        public static string Privacidade_Url
        {
            get { return "https://velviro.com.br/Home/Privacidade"; }
        }
        #endregion Caminhos de links
    }
}
