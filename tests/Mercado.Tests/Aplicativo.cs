// Test helper over the host stand-in for the Android head and the phone's screen (stubs/MercadoHost):
// each test gets a fresh install (a new temporary MERCADO_DADOS), the server stand-in on a free port and the
// real App started as MainActivity starts it. Executar returns what the console would show for a command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MercadoHost;

namespace Mercado.Tests
{
    public sealed class Aplicativo : IDisposable
    {
        readonly Anfitriao anfitriao = new Anfitriao();
        readonly List<string> erros = new List<string>();

        /// <summary>The phone's stored settings and secure storage.</summary>
        public string Dados { get; } = Path.Combine(Path.GetTempPath(), "mercado-teste-" + Guid.NewGuid().ToString("N"));

        /// <summary>The last output: the screen after the start or after the last command.</summary>
        public string Tela { get; private set; }

        /// <summary>The ERRO lines printed since the start (exceptions of the app, commands that failed).</summary>
        public IReadOnlyList<string> Erros => erros;

        public Aplicativo()
        {
            Guardar(anfitriao.Iniciar(Dados, "livre"));
        }

        public string Executar(string comando) => Guardar(anfitriao.Executar(comando));

        string Guardar(string saida)
        {
            erros.AddRange(saida.Split('\n').Where(l => l.StartsWith("ERRO ")));
            return Tela = saida;
        }

        /// <summary>A first run's presentation, as a user goes through it: its four pages, the first branch,
        /// "ACEITAR E COMEÇAR", back past the side menu's sign-in sheet. Returns the screen after it (the home).</summary>
        public string PassarApresentacao()
        {
            foreach (var comando in new[] { "tap apresentacao1.jpg", "tap apresentacao2.jpg", "tap apresentacao3.jpg",
                "tap apresentacao4.jpg", "row Filiais_ListView 0", "tap ACEITAR E COMEÇAR", "back" })
                Executar(comando);
            return Tela;
        }

        public void Dispose()
        {
            anfitriao.Parar();
            try { Directory.Delete(Dados, true); } catch (IOException) { }
        }
    }
}
