/*
 * Declares the storage keys for login and password plus small contracts for server callbacks,
 * closing the app, showing toasts, starting and stopping server alarms and sharing a message.
 */
using System;
using System.Collections.Generic;

namespace Mercado
{
    public enum KeyName_Storage
    {
        Login,
        Senha
    }

    interface IBaseServer
    {
        void CallBackTaskServerObject(Object valor);

        /// <summary>
        /// Generic variant of the callback for results that arrive as a typed list rather than a
        /// single object.
        /// </summary>
        void CallBackTaskServerObjects<T>(List<T> valores);

        /// <summary>
        /// Receives only a numeric status code and no payload.
        /// </summary>
        void CallBackTaskServer(long status);
    }

    interface IExitApp
    {
        void CloseApp();
    }

    public interface IManagerToast
    {
        void MessageToastShow(string mensagem, bool isLong);
    }

    public interface IManagerServerAlarm
    {
        void Start();

        void Stop();
    }

    public interface IShare
    {
        System.Threading.Tasks.Task Show(string message);
    }
}
