/*
 * Keeps push-notification parameters (title, page, page with parameter, offered product, product
 * and message) as string settings that read back empty until set. LimpaTodosParametros resets all
 * six together. The class is not static, but every member is static, so callers use it without an
 * instance.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Mercado
{
    public class StorageNotificacaoPush
    {
        static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        public static void LimpaTodosParametros()
        {
            // Writes empty strings instead of deleting keys. Because every getter defaults to
            // empty, reads after this look the same as before anything was set. Each write is
            // independent, so their order does not matter.
            Titulo = string.Empty;
            Pagina = string.Empty;
            PaginaComParametro = string.Empty;
            ProdutoOferta = string.Empty;
            Produto = string.Empty;
            Mensagem = string.Empty;
        }

        public static string Titulo
        {
            // Only this key uses the Titulo_Parametro prefix; the other five start with
            // ParametroPush_. Renaming any key leaves values already saved under the old key
            // unread.
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("Titulo_Parametro_key", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Titulo_Parametro_key", value); }
        }

        public static string Pagina
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("ParametroPush_Pagina_key", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("ParametroPush_Pagina_key", value); }
        }

        public static string PaginaComParametro
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("ParametroPush_PaginaComParametro_key", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("ParametroPush_PaginaComParametro_key", value); }
        }

        public static string ProdutoOferta
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("ParametroPush_ProdutoOferta_key", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("ParametroPush_ProdutoOferta_key", value); }
        }

        public static string Produto
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("ParametroPush_Produto_key", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("ParametroPush_Produto_key", value); }
        }

        public static string Mensagem
        {
            get { return Plugin.Settings.CrossSettings.Current.GetValueOrDefault("ParametroPush_Mensagem_key", string.Empty); }
            set { Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("ParametroPush_Mensagem_key", value); }
        }
    }
}
