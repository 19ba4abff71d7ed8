/*
 * Calls the server's Pessoas.svc endpoints for push: registering or disconnecting this device's
 * OneSignal id for the logged-in client, marking a notification as read, and reading the unread
 * count. Registration is asynchronous. EnviarDisposivoPush posts a DCDispositivoPush, and its
 * completion handler stores the server's boolean in StorageUsuario.IsAppIdOneSignalSalvoNoServido.
 * GerenciaOneSignal.SetDispositivo checks that flag before sending again.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Mercado
{
    public class GerenciaUsuarioOneSignal
    {
        bool IsDispositivoPushValido()
        {
            // Only Android and iOS count as push-capable.
            return ((Device.RuntimePlatform == "Android") || (Device.RuntimePlatform == "iOS"));
        }

        bool IsPushAtivo()
        {
            return StorageEmpresa.AppIdOneSignal.Length > 0;
        }

        bool IsUsuarioLogado()
        {
            return (StorageUsuario.UserID != "");
        }

        bool IsAppIdOneSignalValido()
        {
            return (StorageUsuario.AppIdOneSignal.Length > 0);
        }

        public void EnviarDisposivoPush()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // The new thread only queues the work onto the UI thread, so the request is built
                // and started there. Nothing is sent when the device is offline.
                new Thread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (IsDispositivoPushValido() && IsPushAtivo() && IsUsuarioLogado())
                        {
                            try
                            {
                                BaseServer baseServer = new BaseServer();

                                string url = baseServer.GetUrl("Pessoas.svc/adicionaDispositivoPush");

                                DCDispositivoPush dCDispositivoPush = GetDCDispositivoPushCompleto();
                                // The DTO is wrapped under the "dispositivo" key of the JSON body.
                                string paramsJsonString = JsonManager.PostSerialize("dispositivo", dCDispositivoPush, typeof(DCDispositivoPush));

                                baseServer.CreateWebClientPOST();

                                baseServer.proxy.UploadStringAsync(new Uri(url), "POST", paramsJsonString);
                                // The completion handler is attached to this request's own
                                // BaseServer instance.
                                baseServer.proxy.UploadStringCompleted += RespostaWeb_EnviarDisposivoPush;
                            }
                            catch (Exception) { }
                        }
                    });

                }).Start();
            }
        }

        /// <summary>
        /// Reading e.Result after a failed upload throws. Any failure leaves the flag false, so a
        /// later SetDispositivo call can register again.
        /// </summary>
        private void RespostaWeb_EnviarDisposivoPush(object sender, UploadStringCompletedEventArgs e)
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        StorageUsuario.IsAppIdOneSignalSalvoNoServido = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
                    }
                    catch (Exception)
                    {
                        StorageUsuario.IsAppIdOneSignalSalvoNoServido = false;
                    }
                });
            }).Start();
        }

        /// <summary>
        /// Returns true when nothing needed sending or once the request has started. It returns
        /// false only when building or starting the request throws, and it never reads the server's
        /// answer.
        /// </summary>
        public bool DesconectaDisposivoPush()
        {
            if (IsDispositivoPushValido() && IsPushAtivo() && IsAppIdOneSignalValido() && StorageUsuario.UserID.Length > 0 && CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    BaseServer baseServer = new BaseServer();

                    string url = baseServer.GetUrl("Pessoas.svc/desconectaDispositivoPush");

                    // The partial payload leaves out SistemaOperacional.
                    DCDispositivoPush dCDispositivoPush = GetDCDispositivoPushParcial();
                    string paramsJsonString = JsonManager.PostSerialize("dispositivo", dCDispositivoPush, typeof(DCDispositivoPush));

                    baseServer.CreateWebClientPOST();

                    baseServer.proxy.UploadStringAsync(new Uri(url), "POST", paramsJsonString);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false while offline without calling the server; otherwise it returns the
        /// server's boolean.
        /// </summary>
        public async Task<bool> SetNotificacaoLida(int codNotificacao)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                BaseServer baseServer = new BaseServer();

                string url = string.Format("Pessoas.svc/SetMensagemNotificacaoLida?codNotificacao={0}&codCliente={1}&codEmpresa={2}", codNotificacao, StorageUsuario.GetUserId(), StorageEmpresa.IdEmpresa);

                return await baseServer.GetBoolHttpAsync(url);
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when no user is logged in or the device is offline.
        /// </summary>
        public async Task<int> GetQuantidadeNotificacoes()
        {
            if (StorageUsuario.UserID != "" && CrossConnectivity.Current.IsConnected)
            {
                BaseServer baseServer = new BaseServer();
                string url = "Pessoas.svc/getQuantidadeMsgNaoLida?codPessoa=" + StorageUsuario.GetUserId().ToString();
                return await baseServer.GetIntHttpAsync(url);
            }
            return 0;
        }

        DCDispositivoPush GetDCDispositivoPushCompleto()
        {
            return new DCDispositivoPush()
            {
                AppIdOneSignal = GetAppIdOneSignal(),
                CodCliente = StorageUsuario.GetUserId(),
                CodEmpresa = StorageEmpresa.IdEmpresa,
                SistemaOperacional = GetSitemaOperacional()
            };
        }

        DCDispositivoPush GetDCDispositivoPushParcial()
        {
            return new DCDispositivoPush()
            {
                AppIdOneSignal = GetAppIdOneSignal(),
                CodCliente = StorageUsuario.GetUserId(),
                CodEmpresa = StorageEmpresa.IdEmpresa
            };
        }

        /// <summary>
        /// An empty stored id is returned as null.
        /// </summary>
        string GetAppIdOneSignal()
        {
            return (StorageUsuario.AppIdOneSignal != string.Empty) ? StorageUsuario.AppIdOneSignal : null;
        }

        string GetSitemaOperacional()
        {
            try
            {
                // Produces text shaped like "<platform> <version> - <model> - (<idiom>)". If
                // DeviceInfo throws, a fixed text is returned instead.
                return string.Format("{0} {1} - {2} - ({3})", DeviceInfo.Platform, DeviceInfo.VersionString, DeviceInfo.Model, DeviceInfo.Idiom);
            }
            catch (Exception)
            {
                return "NÃO DEFINIDO";
            }
        }
    }
}
