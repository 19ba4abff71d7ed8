/*
 * Stores barbecue settings as integer, boolean and string values, each returning a fixed default
 * until first written. The two first-entry flags start true and read true until false is written.
 * Key prefixes vary between Churrasco_, Churras_ and others. The key string, not the property
 * name, is what locates a saved value.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Collections.Generic;

namespace Mercado
{
    public static class StorageChurrasqueiro
    {
        static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        #region Ajustes
        public static bool Churrasco_PrimeiraEntradaAjustes
        {
            get { return AppSettings.GetValueOrDefault("Churrasco_PrimeiraEntradaAjustes_key", true); }
            set { AppSettings.AddOrUpdateValue("Churrasco_PrimeiraEntradaAjustes_key", value); }
        }

        public static bool Churrasco_PrimeiraEntradaConfiguracoes
        {
            get { return AppSettings.GetValueOrDefault("Churrasco_PrimeiraEntradaConfiguracoes_key", true); }
            set { AppSettings.AddOrUpdateValue("Churrasco_PrimeiraEntradaConfiguracoes_key", value); }
        }

        public static int Churrasco_HomemBebe
        {
            // The default of 8 here, 4 for Churrasco_MulherBebe and 1 for Churrasco_AmigosComem
            // apply only while the key has never been written.
            get { return AppSettings.GetValueOrDefault("Churras_HomemBebe_key", 8); }
            set { AppSettings.AddOrUpdateValue("Churras_HomemBebe_key", value); }
        }

        public static int Churrasco_MulherBebe
        {
            get { return AppSettings.GetValueOrDefault("Churras_MulherBebe_key", 4); }
            set { AppSettings.AddOrUpdateValue("Churras_MulherBebe_key", value); }
        }

        public static int Churrasco_AmigosComem
        {
            get { return AppSettings.GetValueOrDefault("Churras_AmigosComem_key", 1); }
            set { AppSettings.AddOrUpdateValue("Churras_AmigosComem_key", value); }
        }

        public static int Churrasco_Tempo
        {
            // Reads 0 when the key is unset.
            get { return AppSettings.GetValueOrDefault("TempoChurras_key", 0); }
            set { AppSettings.AddOrUpdateValue("TempoChurras_key", value); }
        }
        #endregion Ajustes

        #region Configuracoes
        public static int Churrasco_HomemGramasCarne
        {
            // The per-person meat defaults are 450 for men, 350 for women and 150 for children. A
            // written 0 is stored and returned as 0, not replaced by the default.
            get { return AppSettings.GetValueOrDefault("Homem_GramasCarne_Churras_key", 450); }
            set { AppSettings.AddOrUpdateValue("Homem_GramasCarne_Churras_key", value); }
        }

        public static int Churrasco_MulherGramasCarne
        {
            get { return AppSettings.GetValueOrDefault("Mulher_GramasCarne_Churras_key", 350); }
            set { AppSettings.AddOrUpdateValue("Mulher_GramasCarne_Churras_key", value); }
        }

        public static int Churrasco_CriancaGramasCarne
        {
            get { return AppSettings.GetValueOrDefault("Crianca_GramasCarne_Churras_key", 150); }
            set { AppSettings.AddOrUpdateValue("Crianca_GramasCarne_Churras_key", value); }
        }

        public static string Churrasco_TipoCerveja
        {
            // The default text contains a literal {1} token. This class stores and returns the
            // text unchanged and does no formatting.
            get { return AppSettings.GetValueOrDefault("TipoCerveja_key", "Lata{1} 350ml"); }
            set { AppSettings.AddOrUpdateValue("TipoCerveja_key", value); }
        }
        #endregion Configuracoes
    }
}
