// Stand-in for the OneSignalSDK.Xamarin push service: it keeps the app's handlers and subscribes the device at once;
// the host's `push` command opens a notification through AbrirNotificacao.
using OneSignalSDK.Xamarin.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OneSignalSDK.Xamarin.Core
{
    public class Notification
    {
        public string title;
        public Dictionary<string, object> additionalData;
    }

    public class NotificationOpenedResult
    {
        public Notification notification;
    }

    public class PushSubscriptionState
    {
        public string userId;
        public bool isSubscribed;
    }
}

namespace OneSignalSDK.Xamarin
{
    public class OneSignal
    {
        public static OneSignal Default { get; } = new OneSignal();

        public delegate Notification NotificationWillShowDelegate(Notification notification);

        public event NotificationWillShowDelegate NotificationWillShow;
        public event Action<NotificationOpenedResult> NotificationOpened;

        public PushSubscriptionState PushSubscriptionState { get; private set; }

        public void Initialize(string appId)
        {
            PushSubscriptionState = new PushSubscriptionState { userId = Guid.NewGuid().ToString(), isSubscribed = false };
        }

        /// <summary>
        /// Subscribes and reports true without any prompt, unlike OneSignal, whose result follows
        /// the user's answer to the system permission request.
        /// </summary>
        public Task<bool> PromptForPushNotificationsWithUserResponse()
        {
            PushSubscriptionState.isSubscribed = true;
            return Task.FromResult(true);
        }

        /// <summary>The user opens a notification that carries these additionalData.</summary>
        public void AbrirNotificacao(Dictionary<string, object> additionalData)
        {
            var notificacao = new Notification { title = "", additionalData = additionalData };
            notificacao = NotificationWillShow != null ? NotificationWillShow(notificacao) : notificacao;
            NotificationOpened?.Invoke(new NotificationOpenedResult { notification = notificacao });
        }
    }
}
