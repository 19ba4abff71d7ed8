// Stand-in support: where the package replacements print what the phone would do (OPEN, SHARE, DIAL lines),
// and the folder that stands for the phone's storage (MERCADO_DADOS).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace MercadoPacotes
{
    public static class Saida
    {
        public static Action<string> Escrever = Console.WriteLine;

        public static string PastaDados
        {
            get
            {
                string pasta = Environment.GetEnvironmentVariable("MERCADO_DADOS");
                if (string.IsNullOrEmpty(pasta))
                    pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mercado");
                Directory.CreateDirectory(pasta);
                return pasta;
            }
        }
    }

    /// <summary>A file of keys and values in the MERCADO_DADOS folder (the phone's settings, its secure storage).</summary>
    public class ArquivoChaves
    {
        static readonly DataContractJsonSerializer serializador = new DataContractJsonSerializer(typeof(Dictionary<string, string>), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
        readonly string nome;

        public ArquivoChaves(string nome) { this.nome = nome; }

        string Caminho { get { return Path.Combine(Saida.PastaDados, nome); } }

        Dictionary<string, string> Ler()
        {
            if (!File.Exists(Caminho))
                return new Dictionary<string, string>();
            using (var arquivo = File.OpenRead(Caminho))
                return (Dictionary<string, string>)serializador.ReadObject(arquivo);
        }

        public string Obter(string chave)
        {
            lock (this)
            {
                Ler().TryGetValue(chave, out string valor);
                return valor;
            }
        }

        /// <summary>A null value removes the key; returns whether the key was there.</summary>
        public bool Gravar(string chave, string valor)
        {
            lock (this)
            {
                var valores = Ler();
                bool existia = valores.Remove(chave);
                if (valor != null) valores[chave] = valor;
                using (var arquivo = File.Create(Caminho))
                    serializador.WriteObject(arquivo, valores);
                return existia;
            }
        }
    }
}
