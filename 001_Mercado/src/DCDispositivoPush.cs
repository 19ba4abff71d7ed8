/*
 * Data contract that registers a device for push delivery: company and customer codes, the app id
 * string and the operating system name, each sent under its DataMember key.
 */
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCDispositivoPush
    {
        [DataMember(Name = "codEmpresa")]
        public int CodEmpresa { get; set; }

        [DataMember(Name = "codCliente")]
        public int CodCliente { get; set; }

        [DataMember(Name = "appIdOneSignal")]
        public string AppIdOneSignal { get; set; }

        [DataMember(Name = "sistemaOperacional")]
        public string SistemaOperacional { get; set; }
    }
}
