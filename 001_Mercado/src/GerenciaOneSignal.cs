/*
 * Starts OneSignal push notifications and registers the device with the shop server. Inicializar
 * runs only when the company has a OneSignal app id and the device is online. It initializes the
 * SDK, attaches two notification handlers, waits for the permission prompt and then calls
 * SetDispositivo. Both handlers copy additionalData into StorageNotificacaoPush and, when
 * MainPage.main is set, refresh the unread state or run the page's push events. The stored
 * subscription id and saved-on-server flag in StorageUsuario decide whether a registration is
 * sent.
 */
using System;
using System.Collections.Generic;
using OneSignalSDK.Xamarin;
using OneSignalSDK.Xamarin.Core;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace Mercado
{
    public class GerenciaOneSignal
    {
        static public async void Inicializar()
        {
            if (IsPushAtivo() && CrossConnectivity.Current.IsConnected)
            {
                OneSignal.Default.Initialize(StorageEmpresa.AppIdOneSignal);
                OneSignal.Default.NotificationWillShow += Default_NotificationWillShow;
                OneSignal.Default.NotificationOpened += Default_NotificationOpened;

                // Device registration runs only after the user has answered the permission prompt.
                await OneSignal.Default.PromptForPushNotificationsWithUserResponse();

                SetDispositivo();

            }
        }

        static public void SetDispositivo()
        {
            // The && operators evaluate left to right and stop early. GetPlayIdsDoUnuario must
            // stay before IsAppIdOneSignalValido because it stores the id that the latter reads.
            // Once the server has the id, nothing is sent and the id is not re-read.
            if (ValidaPlataforma() && IsPushAtivo() && !IsAppIdOneSignalSalvoNoServidor() && GetPlayIdsDoUnuario() && IsAppIdOneSignalValido())
            {
                new GerenciaUsuarioOneSignal().EnviarDisposivoPush();
            }
        }

        static private bool ValidaPlataforma()
        {
            // On iOS a non-empty UserID is required; other platforms always pass.
            return (Device.RuntimePlatform == "iOS") ? StorageUsuario.UserID != "" : true;
        }

        /// <summary>
        /// Handles a notification that arrives while the app is running and returns it unchanged.
        /// </summary>
        static private Notification Default_NotificationWillShow(Notification notification)
        {
            if (IsNotificacaoNaoNull(notification))
            {
                ConsultaParametroDaNotificacao(notification);
                if (IsAppAberto())
                {
                    ExecutarTarefasAppAberto();
                }
            }
            return notification;
        }

        static private void Default_NotificationOpened(NotificationOpenedResult result)
        {
            if (result != null && IsNotificacaoNaoNull(result.notification))
            {
                ConsultaParametroDaNotificacao(result.notification);
                SetTituloPushChicado(result.notification.title);

                if (IsAppAberto())
                {
                    ExecutarEventoNotificacao();

                }
            }
        }

        private static bool IsNotificacaoNaoNull(Notification notificacao)
        {
            if (notificacao != null && notificacao.additionalData != null)
            {
                return true;
            }
            return false;
        }

        private static void SetTituloPushChicado(string titulo)
        {
            // A null or blank title falls back to the store name.
            StorageNotificacaoPush.Titulo = (titulo == null || titulo.Trim().Length == 0) ? StorageEmpresa.NomeLoja : titulo;
        }

        static private bool IsAppAberto()
        {
            try
            {
                // A non-null MainPage.main is taken as meaning the app is open.
                if (MainPage.main != null) return true;
            }
            catch (Exception) { }

            return false;
        }

        static private void ExecutarEventoNotificacao()
        {
            try
            {
                if (MainPage.main != null) MainPage.main.ExecutaEventosPush();

            }
            catch (Exception) { }
        }

        static private void ExecutarTarefasAppAberto()
        {
            try
            {
                MainPage.main.SetQuantidadeMensagemNaoLida();

                if (Notificacoes_Page.main != null)
                {
                    Notificacoes_Page.main.RecuperarNotificacoes_Web();
                }
            }
            catch (Exception) { }
        }

        static private void ConsultaParametroDaNotificacao(Notification notificacao)
        {
            // Clearing first keeps keys from an earlier notification from mixing with this one.
            StorageNotificacaoPush.LimpaTodosParametros();

            foreach (KeyValuePair<string, object> parametro in notificacao.additionalData)
            {
                SetParametroPush(parametro);
            }
        }

        /// <summary>
        /// Recognised keys are copied as text; any other key is ignored.
        /// </summary>
        private static void SetParametroPush(KeyValuePair<string, object> parametro)
        {
            if (parametro.Key == "Pagina")
            {
                StorageNotificacaoPush.Pagina = parametro.Value.ToString();
            }
            else if (parametro.Key == "PaginaParametro")
            {
                StorageNotificacaoPush.PaginaComParametro = parametro.Value.ToString();

            }
            else if (parametro.Key == "ProdutoOferta")
            {
                StorageNotificacaoPush.ProdutoOferta = parametro.Value.ToString();

            }
            else if (parametro.Key == "Produto")
            {
                StorageNotificacaoPush.Produto = parametro.Value.ToString();

            }
            else if (parametro.Key == "Mensagem")
            {
                StorageNotificacaoPush.Mensagem = parametro.Value.ToString();

            }
        }

        static private bool GetPlayIdsDoUnuario()
        {
            try
            {
                // The subscription id is stored even when isSubscribed is false. Any SDK exception
                // gives false.
                PushSubscriptionState status = OneSignal.Default.PushSubscriptionState;
                StorageUsuario.AppIdOneSignal = status.userId;

                return status.isSubscribed;
            }
            catch (Exception) { }

            return false;
        }

        static private bool IsPushAtivo()
        {
            // Push is treated as off when the company's OneSignal app id is an empty string.
            return StorageEmpresa.AppIdOneSignal != string.Empty;
        }

        static private bool IsAppIdOneSignalSalvoNoServidor()
        {
            return StorageUsuario.IsAppIdOneSignalSalvoNoServido;
        }

        static public bool IsAppIdOneSignalValido()
        {
            return (StorageUsuario.AppIdOneSignal.Length > 0);
        }
    }
}
