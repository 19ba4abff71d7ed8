// Stand-in for the shop server (not the real one), run on its own: serves at MERCADO_SERVIDOR until stopped.
namespace MercadoServidor
{
    public static class Program
    {
        public static void Main()
        {
            var app = Servidor.Iniciar(Environment.GetEnvironmentVariable("MERCADO_SERVIDOR") ?? "http://127.0.0.1:5080/");
            app.WaitForShutdown();
        }
    }
}
