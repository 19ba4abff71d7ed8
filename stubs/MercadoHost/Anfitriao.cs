// Stand-in for the Android head (MainActivity) and the phone's screen: starts the server stand-in and the
// real Mercado.App, and does what a finger does for each typed command. Tests drive it in-process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MercadoHost
{
    /// <summary>
    /// One phone with the app on it: <see cref="Iniciar"/> starts the server stand-in and the app,
    /// <see cref="Executar"/> runs one command and returns what the console shows for it, <see cref="Parar"/>
    /// ends both. Forms keeps statics, so only one lives per process at a time.
    /// </summary>
    public sealed class Anfitriao : IDisposable
    {
        static Anfitriao atual;
        static readonly object assinante = new object();

        Laco laco;
        Application app;
        Microsoft.AspNetCore.Builder.WebApplication servidor;
        readonly StringBuilder saida = new StringBuilder();
        readonly List<object> dialogos = new List<object>();
        readonly HashSet<ScrollView> rolagens = new HashSet<ScrollView>();
        List<Page> mostradas = new List<Page>();

        /// <summary>True once the app has closed itself (IExitApp, or back on its last page).</summary>
        public bool Encerrado { get; private set; }

        /// <summary>
        /// Starts the server stand-in at <paramref name="servidorUrl"/> (default MERCADO_SERVIDOR, else
        /// http://127.0.0.1:5080/; "livre" picks a free port) with <paramref name="dados"/> as MERCADO_DADOS
        /// (null keeps the setting), then the app as MainActivity does. Returns the first screen.
        /// </summary>
        public string Iniciar(string dados = null, string servidorUrl = null)
        {
            atual?.Parar();
            atual = this;
            var cultura = new CultureInfo("pt-BR");
            cultura.NumberFormat.NumberDecimalDigits = 2;   // Android's pt-BR; this machine's ICU data gives 3 ("24,900")
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = cultura;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = cultura;
            if (dados != null)
            {
                Directory.CreateDirectory(dados);
                Environment.SetEnvironmentVariable("MERCADO_DADOS", dados);
            }
            if (servidorUrl == "livre") servidorUrl = "http://127.0.0.1:" + PortaLivre() + "/";
            servidorUrl = servidorUrl ?? Environment.GetEnvironmentVariable("MERCADO_SERVIDOR") ?? "http://127.0.0.1:5080/";
            Environment.SetEnvironmentVariable("MERCADO_SERVIDOR", servidorUrl);
            // A server stand-in started on its own (dotnet run --project stubs/MercadoServidor) keeps its state
            // across restarts of the app: when it holds the address, the app uses it.
            try { servidor = MercadoServidor.Servidor.Iniciar(servidorUrl); }
            catch (IOException) { servidor = null; }

            laco = new Laco { Erro = e => Escrever("ERRO " + Descrever(e)) };
            Device.PlatformServices = new Servicos(laco, Escrever);
            Device.Info = new InfoAparelho();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new string[0]);
            Ticker.SetDefault(laco.Ticker);
            Registrar();
            MercadoPacotes.Saida.Escrever = Escrever;

            return laco.Invocar(() =>
            {
                app = Atividade.Criar();
                app.DescendantAdded += (s, e) => Vigiar(e.Element);
                app.SendStart();
                laco.AteOcioso(Atualizar);
                return Tirar() + Tela.Imprimir(app) + Dialogo();
            });
        }

        static int PortaLivre()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        /// <summary>What the Android head registers, and the platform's alert and action sheet dialogs.</summary>
        static void Registrar()
        {
            if (Atividade.Registrado) return;
            Atividade.Registrado = true;
            DependencyService.Register<ISystemResourcesProvider, RecursosSistema>();
            Atividade.RegistrarServicos();
            MessagingCenter.Subscribe<Page, AlertArguments>(assinante, Page.AlertSignalName, (p, a) => atual?.Abrir(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(assinante, Page.ActionSheetSignalName, (p, a) => atual?.Abrir(a));
        }

        internal static void EscreverAtual(string linha) => atual?.Escrever(linha);

        internal static void Sair()
        {
            if (atual == null) return;
            atual.Escrever("EXIT");
            atual.Encerrado = true;
        }

        public void Escrever(string linha)
        {
            lock (saida) saida.Append(linha).Append('\n');
        }

        string Tirar()
        {
            lock (saida)
            {
                var s = saida.ToString();
                saida.Clear();
                return s;
            }
        }

        /// <summary>A command that a finger cannot do (no such target, a dialog in the way).</summary>
        sealed class Falha : Exception
        {
            public Falha(string mensagem) : base(mensagem) { }
        }

        static string Descrever(Exception e)
        {
            while (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
            if (e is Falha) return e.Message;
            var quadro = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim())
                .FirstOrDefault(l => !Regex.IsMatch(l, @"^at (System|Xamarin|Microsoft|MercadoHost)\.")) ?? "";
            return e.GetType().Name + ": " + e.Message + (quadro == "" ? "" : " (" + quadro + ")");
        }

        void Abrir(object dialogo)
        {
            if (laco.Thread != Thread.CurrentThread) { laco.Postar(() => Abrir(dialogo)); return; }
            dialogos.Add(dialogo);
        }

        string Dialogo()
        {
            switch (dialogos.FirstOrDefault())
            {
                case AlertArguments a:
                    return "ALERT " + A(a.Title) + " " + A(a.Message) + (a.Accept == null ? "" : " [" + a.Accept + "]") + " [" + a.Cancel + "]\n";
                case ActionSheetArguments s:
                    return "SHEET " + A(s.Title) + string.Concat(new[] { s.Destruction }.Concat(s.Buttons ?? new string[0]).Concat(new[] { s.Cancel })
                        .Where(b => b != null).Select(b => " [" + b.Replace("\n", "\\n") + "]")) + "\n";   // an option of several lines: its \n shown as in ALERT
                default: return "";
            }
        }

        static string A(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        // ScrollView.ScrollToAsync waits for the renderer to say it has scrolled. Views added later bubble
        // up to the app; those already there are seen when their page comes to the front.
        void Vigiar(Element e)
        {
            if (!(e is ScrollView sv) || !rolagens.Add(sv)) return;
            sv.ScrollToRequested += (s, a) => laco.Postar(() =>
            {
                if (a.Mode == ScrollToMode.Position) ((IScrollViewController)sv).SetScrolledPosition(a.ScrollX, a.ScrollY);
                ((IScrollViewController)sv).SendScrollFinished();
            });
            sv.SendScrollFinished();
        }

        /// <summary>As a renderer does when pages come to the front or leave it: platform enabled,
        /// Appearing / Disappearing. True when something changed.</summary>
        bool Atualizar()
        {
            var agora = Tela.Mostradas(app);
            if (agora.SequenceEqual(mostradas)) return false;
            var antes = mostradas;
            mostradas = agora;
            foreach (var p in Enumerable.Reverse(antes).Where(p => !agora.Contains(p))) p.SendDisappearing();
            foreach (var p in agora)
            {
                foreach (var d in p.Descendants()) Vigiar(d);
                p.IsPlatformEnabled = true;
                if (p is FlyoutPage f) f.Flyout.IsPlatformEnabled = true; // rendered with its detail, drawer open or not
                p.SendAppearing();
            }
            return true;
        }

        /// <summary>Runs one command as a finger would and returns what the console shows: the lines the
        /// app printed through the phone (TOAST, OPEN, ...), then the screen and the open dialog.</summary>
        public string Executar(string comando)
        {
            if (laco == null) return "ERRO the app is not started\n";
            return laco.Invocar(() =>
            {
                try
                {
                    Comando(comando.Trim());
                }
                catch (Exception e)
                {
                    Escrever("ERRO " + Descrever(e));
                }
                laco.AteOcioso(Atualizar);
                return Tirar() + Tela.Imprimir(app) + Dialogo();
            });
        }

        static List<string> Partes(string linha)
        {
            var r = new List<string>();
            int i = 0;
            while (i < linha.Length)
            {
                if (char.IsWhiteSpace(linha[i])) { i++; continue; }
                if (linha[i] == '"')
                {
                    int f = linha.IndexOf('"', i + 1);
                    if (f < 0) f = linha.Length;
                    r.Add(linha.Substring(i + 1, f - i - 1));
                    i = f + 1;
                }
                else
                {
                    int f = i;
                    while (f < linha.Length && !char.IsWhiteSpace(linha[f])) f++;
                    r.Add(linha.Substring(i, f - i));
                    i = f;
                }
            }
            return r;
        }

        /// <summary>The rest of the line after n words, quotes removed when it is one quoted piece.</summary>
        static string Resto(string linha, int n)
        {
            var s = linha;
            for (int k = 0; k < n; k++)
            {
                s = s.TrimStart();
                if (s.StartsWith("\"")) { int f = s.IndexOf('"', 1); s = f < 0 ? "" : s.Substring(f + 1); }
                else { int f = s.IndexOfAny(new[] { ' ', '\t' }); s = f < 0 ? "" : s.Substring(f); }
            }
            s = s.Trim();
            return s.Length > 1 && s.StartsWith("\"") && s.EndsWith("\"") && s.IndexOf('"', 1) == s.Length - 1 ? s.Substring(1, s.Length - 2) : s;
        }

        void Comando(string linha)
        {
            var p = Partes(linha);
            if (p.Count == 0) return;
            string verbo = p[0].ToLowerInvariant();
            if (Encerrado && verbo != "show" && verbo != "quit") throw new Falha("the app has closed");

            // A dialog is in front of the page: one button is closed by the next command as if tapped,
            // two buttons or an action sheet take `answer` (or back) first.
            if (dialogos.Count > 0 && verbo != "answer" && verbo != "show" && verbo != "back" && verbo != "quit")
            {
                if (dialogos[0] is AlertArguments a && a.Accept == null) { Responder(a.Cancel); laco.AteOcioso(Atualizar); laco.Postar(() => { }); }   // the command's own quiet time starts now
                else throw new Falha("a dialog is open: answer it first");
            }

            switch (verbo)
            {
                case "show":
                case "quit":
                    break;
                case "tap":
                    Tocar(Alvo(Resto(linha, 1), null));
                    break;
                case "type":
                {
                    var e = Alvo(p.ElementAtOrDefault(1), x => x is InputView || x is SearchBar);
                    var texto = Resto(linha, 2);
                    if (e is InputView iv) iv.Text = texto;
                    else ((SearchBar)e).Text = texto;
                    break;
                }
                case "enter":
                {
                    var e = Alvo(Resto(linha, 1), x => x is Entry || x is SearchBar || x is Editor);
                    if (e is Entry en) en.SendCompleted();
                    else if (e is Editor ed) ed.SendCompleted();
                    else ((SearchBar)e).OnSearchButtonPressed();
                    break;
                }
                case "row":
                case "rowtap":
                {
                    var lista = (ListView)Alvo(p.ElementAtOrDefault(1), x => x is ListView);
                    var linhas = Tela.Linhas(lista);
                    int i = int.Parse(p.ElementAtOrDefault(2) ?? "");
                    if (i < 0 || i >= linhas.Count) throw new Falha("no row " + i + " (the list has " + linhas.Count + ")");
                    string alvo = Resto(linha, 3);
                    if (verbo == "row" || Tela.Igual(alvo, "cell")) lista.NotifyRowTapped(i, linhas[i]);
                    else Tocar(Tela.Achar(linhas[i], alvo, new Tela.Nomes()) ?? throw new Falha("no " + alvo + " in row " + i));
                    break;
                }
                case "pick":
                {
                    var pk = (Picker)Alvo(p.ElementAtOrDefault(1), x => x is Picker);
                    var v = Resto(linha, 2);
                    int i = pk.Items.ToList().FindIndex(s => Tela.Igual(s, v));
                    if (i < 0 && !int.TryParse(v, out i)) throw new Falha("no option " + v);
                    if (i < 0 || i >= pk.Items.Count) throw new Falha("no option " + v);
                    pk.SelectedIndex = i;
                    break;
                }
                case "toggle":
                {
                    var e = Alvo(Resto(linha, 1), x => x is Switch || x is CheckBox);
                    if (e is Switch sw) sw.IsToggled = !sw.IsToggled;
                    else ((CheckBox)e).IsChecked = !((CheckBox)e).IsChecked;
                    break;
                }
                case "slide":
                    ((Slider)Alvo(p.ElementAtOrDefault(1), x => x is Slider)).Value = double.Parse(p.ElementAtOrDefault(2), CultureInfo.InvariantCulture);
                    break;
                case "date":
                    ((DatePicker)Alvo(p.ElementAtOrDefault(1), x => x is DatePicker)).Date =
                        DateTime.ParseExact(p.ElementAtOrDefault(2) ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "answer":
                    if (dialogos.Count == 0) throw new Falha("no dialog is open");
                    Responder(Resto(linha, 1));
                    break;
                case "back":
                    Voltar();
                    break;
                case "menu":
                {
                    var menu = mostradas.OfType<FlyoutPage>().LastOrDefault() ?? throw new Falha("this page has no side menu");
                    menu.IsPresented = true;
                    break;
                }
                case "push":
                {
                    var dados = new Dictionary<string, object>();
                    foreach (var par in p.Skip(1))
                    {
                        int igual = par.IndexOf('=');
                        if (igual <= 0) throw new Falha("push takes key=value: " + par);
                        dados[par.Substring(0, igual)] = par.Substring(igual + 1);
                    }
                    OneSignalSDK.Xamarin.OneSignal.Default.AbrirNotificacao(dados);
                    break;
                }
                case "scroll":
                    ((IScrollViewController)Alvo(p.ElementAtOrDefault(1), x => x is ScrollView))
                        .SetScrolledPosition(0, double.Parse(p.ElementAtOrDefault(2) ?? "", CultureInfo.InvariantCulture));
                    break;
                case "refresh":
                {
                    // A finger pulling the list down: only where the list allows it.
                    var lista = (ListView)Alvo(Resto(linha, 1), x => x is ListView);
                    if (!lista.IsPullToRefreshEnabled) throw new Falha("this list has no pull to refresh");
                    ((IListViewController)lista).SendRefreshing();
                    break;
                }
                case "wait":
                    laco.Esperar((long)(double.Parse(p.ElementAtOrDefault(1) ?? "", CultureInfo.InvariantCulture) * 1000), Atualizar);
                    break;
                default:
                    throw new Falha("unknown command: " + verbo);
            }
        }

        /// <summary>The target on the page in front (its toolbar too), matching the filter if given.</summary>
        Element Alvo(string alvo, Func<Element, bool> filtro)
        {
            if (string.IsNullOrEmpty(alvo)) throw new Falha("no target given");
            var nomes = new Tela.Nomes();
            foreach (var pg in mostradas) nomes.Ler(pg);
            var frente = Tela.Frente(app);
            // The tabs of a tabbed page in front are targets too (a finger on the tab bar).
            var abas = (frente?.Parent as TabbedPage)?.Children.Cast<Element>() ?? Enumerable.Empty<Element>();
            var e = Tela.Achar(frente, alvo, nomes, Tela.Barra(app).Cast<Element>().Concat(abas).Where(t => filtro == null), filtro);
            return e ?? throw new Falha("no such target: " + alvo);
        }

        /// <summary>A finger on e: a button, a toolbar item, or the nearest tap gesture under it.</summary>
        void Tocar(Element e)
        {
            if (e is VisualElement v && !v.IsEnabled) throw new Falha("disabled: " + Tela.Texto(e));
            switch (e)
            {
                case Button b: b.SendClicked(); return;
                case ImageButton ib: ib.SendClicked(); return;
                case ToolbarItem t: ((IMenuItemController)t).Activate(); return;
                case Page aba when aba.Parent is TabbedPage abas: abas.CurrentPage = aba; return;
            }
            for (var x = e; x != null; x = x.Parent)
            {
                if (x is View vw)
                {
                    var toques = vw.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired <= 1).ToList();
                    if (toques.Count > 0)
                    {
                        foreach (var g in toques) g.SendTapped(vw);
                        return;
                    }
                }
                if (x is Button b) { b.SendClicked(); return; }
                if (x is Page || x is Cell) break;
            }
            throw new Falha("nothing to tap on " + (Tela.Texto(e) ?? e.GetType().Name));
        }

        void Responder(string texto)
        {
            var d = dialogos[0];
            if (d is AlertArguments a)
            {
                if (a.Accept != null && Tela.Igual(a.Accept, texto)) a.SetResult(true);
                else if (Tela.Igual(a.Cancel, texto) || texto == null) a.SetResult(false);
                else throw new Falha("the alert has no button " + texto);
            }
            else
            {
                var s = (ActionSheetArguments)d;
                var opcao = texto == null ? s.Cancel
                    : new[] { s.Cancel, s.Destruction }.Concat(s.Buttons ?? new string[0]).FirstOrDefault(b => Tela.Igual(b, texto) || Tela.Igual(b?.Replace("\n", "\\n"), texto))
                      ?? throw new Falha("the sheet has no option " + texto);
                s.SetResult(opcao);
            }
            dialogos.RemoveAt(0);
        }

        /// <summary>The phone's back button, as the Android head handles it.</summary>
        void Voltar()
        {
            if (dialogos.Count > 0) { Responder(null); return; }
            var modais = app.NavigationProxy.ModalStack;
            if (modais.Count > 0)
            {
                var topo = modais[modais.Count - 1];
                if (!topo.SendBackButtonPressed()) topo.Navigation.PopModalAsync();
                return;
            }
            var menu = mostradas.OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
            if (menu != null) { menu.IsPresented = false; return; }
            if (!app.MainPage.SendBackButtonPressed()) Sair();
        }

        /// <summary>Ends the app and the server stand-in.</summary>
        public void Parar()
        {
            if (laco == null) return;
            laco.Parar();
            laco = null;
            try { servidor?.StopAsync().Wait(5000); } catch (Exception) { }
            servidor = null;
            if (atual == this) atual = null;
        }

        public void Dispose() => Parar();
    }
}
