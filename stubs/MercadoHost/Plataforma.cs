// Stand-in for the Android head (MercadoDroid) and the phone's screen: the platform services that the
// Xamarin.Forms Android backend gives the app (main-thread loop, timers, animation ticker, sizes).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MercadoHost
{
    /// <summary>
    /// The phone's main (UI) thread: a queue of posted work, a SynchronizationContext so that awaits and
    /// WebClient events come back to it, Device.StartTimer timers on a clock that only `wait` moves, and
    /// the animation ticker.
    /// </summary>
    internal sealed class Laco : SynchronizationContext
    {
        const int Quieto = 300, Limite = 20000;
        static int httpAtivos;
        static MeterListener medidor;

        readonly object trava = new object();
        readonly Queue<Action> fila = new Queue<Action>();
        readonly List<(long quando, long intervalo, Func<bool> f)> timers = new List<(long, long, Func<bool>)>();
        readonly Stopwatch relogio = Stopwatch.StartNew();
        long ultimaAtividade;
        volatile bool parado;
        public readonly Thread Thread;
        public readonly TickerHost Ticker = new TickerHost();
        public Action<Exception> Erro = e => { };
        /// <summary>Milliseconds on the phone's clock (timers).</summary>
        public long Agora;

        public Laco()
        {
            VigiarHttp();
            Thread = new Thread(Principal) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        // HTTP requests in flight keep the app from being idle (System.Net.Http's own metric).
        static void VigiarHttp()
        {
            if (medidor != null) return;
            medidor = new MeterListener();
            medidor.InstrumentPublished = (i, l) =>
            {
                if (i.Meter.Name == "System.Net.Http" && i.Name == "http.client.active_requests") l.EnableMeasurementEvents(i);
            };
            medidor.SetMeasurementEventCallback<long>((i, v, t, s) => Interlocked.Add(ref httpAtivos, (int)v));
            medidor.Start();
        }

        // WebClient's *Async calls are AsyncOperations of the context they start on, from the call to the posted
        // completion (before the HTTP request itself is on the wire, and after it is off); async void methods,
        // which may wait for an alert, are operations too and are not counted.
        int operacoes;
        public override void OperationStarted() { if (DeAsyncOperation()) Interlocked.Increment(ref operacoes); }
        public override void OperationCompleted() { if (DeAsyncOperation()) Interlocked.Decrement(ref operacoes); }
        static bool DeAsyncOperation() => new StackTrace().GetFrames().Any(f => f.GetMethod()?.DeclaringType == typeof(System.ComponentModel.AsyncOperation));

        public void Postar(Action a)
        {
            lock (trava)
            {
                fila.Enqueue(a);
                ultimaAtividade = relogio.ElapsedMilliseconds;
                Monitor.PulseAll(trava);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Postar(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invocar(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs f on the main thread and waits for it; its exception is thrown here.</summary>
        public T Invocar<T>(Func<T> f)
        {
            if (Thread.CurrentThread == Thread) return f();
            T r = default;
            Exception erro = null;
            using (var feito = new ManualResetEventSlim())
            {
                Postar(() => { try { r = f(); } catch (Exception e) { erro = e; } finally { feito.Set(); } });
                feito.Wait();
            }
            if (erro != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(erro).Throw();
            return r;
        }

        public void Invocar(Action a) => Invocar(() => { a(); return 0; });

        public void IniciarTimer(TimeSpan intervalo, Func<bool> f)
        {
            long ms = Math.Max(0, (long)intervalo.TotalMilliseconds);
            lock (trava) { timers.Add((Agora + ms, ms, f)); Monitor.PulseAll(trava); }
        }

        public void Parar()
        {
            parado = true;
            lock (trava) Monitor.PulseAll(trava);
        }

        Action Tirar(int espera)
        {
            lock (trava)
            {
                if (fila.Count == 0 && espera > 0) Monitor.Wait(trava, espera);
                return fila.Count > 0 ? fila.Dequeue() : null;
            }
        }

        void Rodar(Action a)
        {
            try { a(); }
            catch (Exception e) { Erro(e); }
            // The quiet interval counts from the end of the work too: threads it started may not have posted yet.
            lock (trava) ultimaAtividade = relogio.ElapsedMilliseconds;
        }

        void Principal()
        {
            SetSynchronizationContext(this);
            while (!parado)
            {
                var a = Tirar(100);
                if (a != null) Rodar(a);
            }
        }

        bool DispararTimer()
        {
            (long quando, long intervalo, Func<bool> f) t;
            lock (trava)
            {
                int i = timers.FindIndex(x => x.quando <= Agora);
                if (i < 0) return false;
                t = timers[i];
                timers.RemoveAt(i);
            }
            bool repetir = false;
            Rodar(() => repetir = t.f());
            if (repetir) lock (trava) timers.Add((t.quando + Math.Max(1, t.intervalo), t.intervalo, t.f));
            return true;
        }

        /// <summary>
        /// Runs the main thread's work until the app is idle: the queue is empty, no timer is due, no
        /// animation runs, no HTTP request is in flight and nothing was posted for a quiet interval
        /// (background threads post their results). `mudou` lets the host react (pages that come to
        /// the front); it returns true when it did something. Capped at 20 s.
        /// </summary>
        public void AteOcioso(Func<bool> mudou)
        {
            long inicio = relogio.ElapsedMilliseconds;
            while (relogio.ElapsedMilliseconds - inicio < Limite)
            {
                var a = Tirar(0);
                if (a != null) { Rodar(a); continue; }
                if (DispararTimer()) continue;
                if (Ticker.Ativo) { Rodar(Ticker.Passo); continue; }
                if (mudou()) { lock (trava) ultimaAtividade = relogio.ElapsedMilliseconds; continue; }
                long quieto;
                lock (trava) quieto = relogio.ElapsedMilliseconds - ultimaAtividade;
                if (Volatile.Read(ref httpAtivos) > 0 || Volatile.Read(ref operacoes) > 0 || quieto < Quieto || OutrasThreadsTrabalhando())
                {
                    a = Tirar(20);
                    if (a != null) Rodar(a);
                    continue;
                }
                return;
            }
        }

        /// <summary>
        /// Whether a thread other than this one is running or waiting for a processor (state R in Linux's
        /// /proc): an app thread between its request and its post, slow on a loaded machine.
        /// </summary>
        static bool OutrasThreadsTrabalhando()
        {
            if (!Directory.Exists("/proc/self/task")) return false;
            int trabalhando = 0;
            foreach (var tarefa in Directory.GetDirectories("/proc/self/task"))
            {
                try
                {
                    string stat = File.ReadAllText(Path.Combine(tarefa, "stat"));
                    if (stat[stat.LastIndexOf(')') + 2] == 'R') trabalhando++;
                }
                catch (IOException) { }
            }
            return trabalhando > 1;
        }

        /// <summary>`wait`: the phone's clock moves on, firing the timers due in between.</summary>
        public void Esperar(long ms, Func<bool> mudou)
        {
            long fim = Agora + ms;
            while (true)
            {
                long proximo;
                lock (trava) proximo = timers.Count == 0 ? long.MaxValue : timers.Min(t => t.quando);
                if (proximo > fim) break;
                Agora = Math.Max(Agora, proximo);
                AteOcioso(mudou);
            }
            Agora = fim;
            AteOcioso(mudou);
        }
    }

    /// <summary>Animation ticker: each step moves the animations 16 ms on; the loop steps it while it runs.</summary>
    internal sealed class TickerHost : Ticker
    {
        public bool Ativo;
        protected override void EnableTimer() => Ativo = true;
        protected override void DisableTimer() => Ativo = false;
        public void Passo() => SendSignals(16);
    }

    internal sealed class Servicos : IPlatformServices
    {
        readonly Laco laco;
        readonly Action<string> escrever;

        public Servicos(Laco laco, Action<string> escrever)
        {
            this.laco = laco;
            this.escrever = escrever;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != laco.Thread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => laco.Postar(action);
        public Ticker CreateTicker() => laco.Ticker;
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public string GetMD5Hash(string input) => GetHash(input);

        // Android's default text sizes (sp).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Header: return 24;
                case NamedSize.Title: return 22;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var http = new HttpClient())
                return new MemoryStream(await http.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new Armazenamento();
        public void OpenUriAction(Uri uri) => escrever("OPEN " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => laco.IniciarTimer(interval, callback);
        public void QuitApplication() => Anfitriao.Sair();

        // No renderer measures anything: a rough size so that a layout pass does not divide by zero.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));
    }

    /// <summary>The app's own storage (Forms keeps its image cache there): a folder in the temporary folder.</summary>
    internal sealed class Armazenamento : IIsolatedStorageFile
    {
        static readonly string raiz = Path.Combine(Path.GetTempPath(), "mercado-host");

        static string P(string path) => Path.Combine(raiz, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(P(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
    }

    /// <summary>A 360x640 phone at scale 3.</summary>
    internal sealed class InfoAparelho : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public sealed class RecursosSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
