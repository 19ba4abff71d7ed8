/*
 * Persists cart id, order timestamp and the CPF-on-invoice choice in the settings store, each with
 * a default for a key never written.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;

namespace Mercado
{
    public static class StoragePedido
    {
        static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        public static int IdCarrinho
        {
            // Reads 0 when no cart id has been stored.
            get { return AppSettings.GetValueOrDefault("idCarrinho_key", 0); }
            set { AppSettings.AddOrUpdateValue("idCarrinho_key", value); }
        }

        public static DateTime DataPedido //Data e Hora do pedido que está em aceite
        {
            // Falls back to the fixed DateTime built here when unset. That is the same value as
            // StorageUsuario.DataDefault.
            get { return AppSettings.GetValueOrDefault("DataPedido_key", new DateTime(2000, 1, 1)); }
            set { AppSettings.AddOrUpdateValue("DataPedido_key", value); }
        }

        public static bool IsCpfNota //Cliente escolheu emitir nota no CPF dele.
        {
            get { return AppSettings.GetValueOrDefault("IsCpfNota_key", false); }
            set { AppSettings.AddOrUpdateValue("IsCpfNota_key", value); }
        }
    }
}
