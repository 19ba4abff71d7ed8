// Stand-in for the Plugin.Settings package: the phone's stored settings, kept as JSON in a file of the
// MERCADO_DADOS folder so that they survive a restart.
using MercadoPacotes;
using Plugin.Settings.Abstractions;
using System;
using System.Globalization;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Has only string, int, bool and DateTime overloads and no fileName argument, unlike
    /// Plugin.Settings, which also has long, double, decimal, float and Guid overloads and a Clear
    /// method.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, DateTime value);
        bool Contains(string key);
        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new ArquivoConfiguracoes();
    }

    class ArquivoConfiguracoes : ISettings
    {
        readonly ArquivoChaves arquivo = new ArquivoChaves("configuracoes.json");

        string Obter(string key) { return arquivo.Obter(key); }
        bool Gravar(string key, string valor) { arquivo.Gravar(key, valor); return true; }

        public string GetValueOrDefault(string key, string defaultValue) { return Obter(key) ?? defaultValue; }
        public int GetValueOrDefault(string key, int defaultValue) { string v = Obter(key); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
        public bool GetValueOrDefault(string key, bool defaultValue) { string v = Obter(key); return v == null ? defaultValue : bool.Parse(v); }
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) { string v = Obter(key); return v == null ? defaultValue : DateTime.Parse(v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
        public bool AddOrUpdateValue(string key, string value) { return Gravar(key, value); }
        public bool AddOrUpdateValue(string key, int value) { return Gravar(key, value.ToString(CultureInfo.InvariantCulture)); }
        public bool AddOrUpdateValue(string key, bool value) { return Gravar(key, value.ToString()); }
        public bool AddOrUpdateValue(string key, DateTime value) { return Gravar(key, value.ToString("o", CultureInfo.InvariantCulture)); }
        public bool Contains(string key) { return Obter(key) != null; }
        public void Remove(string key) { arquivo.Gravar(key, null); }
    }
}
