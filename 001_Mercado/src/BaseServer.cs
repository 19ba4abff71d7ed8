/*
 * Calls the store server over HTTP, with URLs built from the MERCADO_SERVIDOR and
 * MERCADO_PAGAMENTO environment variables. Inicializa* calls replace the shared proxy field with a
 * new WebClient, attach the caller's completion handler and start an asynchronous GET or JSON
 * POST. The Task-based helpers use their own WebClient and pass the response JSON to JsonManager
 * under the key "result". Any failure is turned into null, which the typed wrappers map to false,
 * 0 or null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Mercado
{
    /// <summary>
    /// Acesso ao servidor da loja ("Servico.svc/metodo?parametros"). O endereço vem da configuração MERCADO_SERVIDOR;
    /// o serviço de apoio ao pagamento, de MERCADO_PAGAMENTO. Cada CreateWebClient* cria um proxy novo, porque os
    /// chamadores ligam os eventos depois de cada chamada e nunca os desligam.
    /// </summary>
    class BaseServer
    {
        public WebClient proxy;

        public static string UrlServidor
        {
            // Used when the variable is unset; its value is also the base for UrlApoioService.
            get { return Environment.GetEnvironmentVariable("MERCADO_SERVIDOR") ?? "http://127.0.0.1:5080/"; }
        }

        public static string UrlApoioService
        {
            get { return Environment.GetEnvironmentVariable("MERCADO_PAGAMENTO") ?? UrlServidor.TrimEnd('/') + "/ApoioService.svc/"; }
        }

        public string GetUrl(string metodo)
        {
            return UrlServidor.TrimEnd('/') + "/" + metodo.TrimStart('/');
        }

        public void CreateWebClientGET()
        {
            proxy = new WebClient { Encoding = Encoding.UTF8 };
        }

        public void CreateWebClientPOST()
        {
            CreateWebClientGET();
            // Must run after CreateWebClientGET, which replaces proxy and would drop this header.
            proxy.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
        }

        public void InicializaGET(string metodo, DownloadStringCompletedEventHandler evento)
        {
            CreateWebClientGET();
            // The handler is attached before the call starts, so the completion event cannot fire
            // without it.
            proxy.DownloadStringCompleted += evento;
            proxy.DownloadStringAsync(new Uri(GetUrl(metodo)));
        }

        public void InicializaPOST(string metodo, string json, UploadStringCompletedEventHandler evento)
        {
            CreateWebClientPOST();
            proxy.UploadStringCompleted += evento;
            proxy.UploadStringAsync(new Uri(GetUrl(metodo)), "POST", json);
        }

        public void InicializaPOST_ApoioService(string metodo, string json, UploadStringCompletedEventHandler evento)
        {
            CreateWebClientPOST();
            proxy.UploadStringCompleted += evento;
            // Unlike GetUrl, a leading slash in metodo is kept, so "/x" would produce a double
            // slash.
            proxy.UploadStringAsync(new Uri(UrlApoioService.TrimEnd('/') + "/" + metodo), "POST", json);
        }

        #region ASYNCs
        private async Task<object> GetResultHttpAsync<T>(string metodo)
        {
            try
            {
                // A separate client per call, so concurrent awaits never share the proxy field.
                string json = await new WebClient { Encoding = Encoding.UTF8 }.DownloadStringTaskAsync(new Uri(GetUrl(metodo))).ConfigureAwait(false);
                return JsonManager.DeserializeObject<T>(json, "result");
            }
            catch (Exception)
            {
                // Network, HTTP and parsing errors all end here as null.
                return null;
            }
        }

        /// <summary>
        /// false quando a resposta falha.
        /// </summary>
        public async Task<bool> GetBoolHttpAsync(string metodo)
        {
            object result = await GetResultHttpAsync<bool>(metodo).ConfigureAwait(false);
            // Both a failure (null) and a false result give false.
            return result != null && (bool)result;
        }

        /// <summary>
        /// 0 quando a resposta falha.
        /// </summary>
        public async Task<int> GetIntHttpAsync(string metodo)
        {
            object result = await GetResultHttpAsync<int>(metodo).ConfigureAwait(false);
            return result != null ? (int)result : 0;
        }

        /// <summary>
        /// null quando a resposta falha.
        /// </summary>
        public async Task<List<EntidadeSecaoProdutos>> GetHttpAsync(string metodo)
        {
            // The as cast also yields null when the deserialized object is not this list type.
            return await GetResultHttpAsync<List<EntidadeSecaoProdutos>>(metodo).ConfigureAwait(false) as List<EntidadeSecaoProdutos>;
        }

        public async Task<List<EntidadeMensagemCasoFalteProduto>> GetEntidadeMensagemCasoFalteProdutoAsync(string metodo)
        {
            return await GetResultHttpAsync<List<EntidadeMensagemCasoFalteProduto>>(metodo).ConfigureAwait(false) as List<EntidadeMensagemCasoFalteProduto>;
        }
        #endregion
    }
}
