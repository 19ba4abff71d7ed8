// Stand-in for the Android head's MainActivity: LoadApplication(new App()) and the app's services that
// the head registers in DependencyService (its toast and its app closer).
using Xamarin.Forms;

namespace MercadoHost
{
    internal static class Atividade
    {
        public static bool Registrado;

        public static Application Criar() => new Mercado.App();

        public static void RegistrarServicos()
        {
            DependencyService.Register<Mercado.IManagerToast, Toast>();
            DependencyService.Register<Mercado.IExitApp, FecharApp>();
        }
    }

    internal sealed class Toast : Mercado.IManagerToast
    {
        public void MessageToastShow(string mensagem, bool isLong) => Anfitriao.EscreverAtual("TOAST " + mensagem);
    }

    internal sealed class FecharApp : Mercado.IExitApp
    {
        public void CloseApp() => Anfitriao.Sair();
    }
}
