// Stand-in for the device side of Xamarin.Essentials (its netstandard build throws off a phone): the browser,
// share sheet and dialer print their OPEN, SHARE and DIAL lines; secure storage is a file in MERCADO_DADOS.
using MercadoPacotes;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Saida.Escrever("OPEN " + uri);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Uri { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Saida.Escrever("SHARE " + string.Join(" ", new[] { request.Text, request.Uri }).Trim());
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Saida.Escrever("DIAL " + number);
        }
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// These are plain strings here, while Xamarin.Essentials gives DevicePlatform and
        /// DeviceIdiom values. On a phone, the model and OS version come from the device, not from
        /// the host machine's name and OS.
        /// </summary>
        public static string Platform { get { return "Android"; } }
        public static string VersionString { get { return System.Environment.OSVersion.Version.ToString(); } }
        public static string Model { get { return System.Environment.MachineName; } }
        public static string Idiom { get { return "Phone"; } }
    }

    public static class SecureStorage
    {
        static readonly ArquivoChaves arquivo = new ArquivoChaves("armazenamento-seguro.json");

        public static Task<string> GetAsync(string key) { return Task.FromResult(arquivo.Obter(key)); }

        public static Task SetAsync(string key, string value)
        {
            arquivo.Gravar(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) { return arquivo.Gravar(key, null); }
    }
}
