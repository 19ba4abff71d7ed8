// Stand-in for the phone's screen: which page is in front, the text screen, and finding what a finger
// touches by x:Name (or field name) or by the text it shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MercadoHost
{
    internal static class Tela
    {
        static readonly MethodInfo nomeEmEscopo = typeof(NameScope).GetMethod("NameOf", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The pages shown, root first; the last one is in front (top modal, else the top of the
        /// navigation stacks; an open side menu is in front of its detail, which stays shown).</summary>
        public static List<Page> Mostradas(Application app)
        {
            var lista = new List<Page>();
            var modais = app.NavigationProxy.ModalStack;
            Juntar(modais.Count > 0 ? modais[modais.Count - 1] : app.MainPage, lista);
            return lista;
        }

        static void Juntar(Page p, List<Page> lista)
        {
            if (p == null) return;
            lista.Add(p);
            if (p is FlyoutPage f)
            {
                Juntar(f.Detail, lista);
                if (f.IsPresented) Juntar(f.Flyout, lista);
            }
            else if (p is IPageContainer<Page> c) Juntar(c.CurrentPage, lista);
        }

        public static Page Frente(Application app) => Mostradas(app).LastOrDefault();

        /// <summary>Toolbar items of the page in front and of the pages that hold it.</summary>
        public static List<ToolbarItem> Barra(Application app)
        {
            var pagina = Frente(app);
            var lista = new List<ToolbarItem>();
            for (Element e = pagina; e is Page p; e = e.Parent)
                lista.InsertRange(0, p.ToolbarItems.Where(t => !lista.Contains(t)));
            return lista;
        }

        #region Names and texts

        /// <summary>Names of the elements: fields of the page and of the app's own views, else the x:Name
        /// in their XAML name scope (templates too).</summary>
        public sealed class Nomes
        {
            readonly Dictionary<object, string> campos = new Dictionary<object, string>();
            readonly HashSet<object> lidos = new HashSet<object>();

            public void Ler(object dono)
            {
                if (dono == null || !lidos.Add(dono)) return;
                for (var t = dono.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                    foreach (var c in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (c.GetValue(dono) is Element v && v != dono && !campos.ContainsKey(v))
                        {
                            var n = c.Name;
                            if (n.StartsWith("<")) n = n.Substring(1, n.IndexOf('>') - 1);
                            campos[v] = n;
                        }
            }

            public string De(Element e)
            {
                if (campos.TryGetValue(e, out var n)) return n;
                for (Element x = e; x != null; x = x.Parent)
                    if (NameScope.GetNameScope(x) is NameScope ns)
                    {
                        n = (string)nomeEmEscopo.Invoke(ns, new object[] { e });
                        if (n != null) return n;
                    }
                return null;
            }
        }

        static string Fonte(ImageSource s)
        {
            switch (s)
            {
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case FontImageSource g: return g.Glyph;
                case null: return null;
                default: return "(" + s.GetType().Name + ")";
            }
        }

        static string OuMarca(string texto, string marca) =>
            string.IsNullOrEmpty(texto) ? (string.IsNullOrEmpty(marca) ? null : "<" + marca + ">") : texto;

        /// <summary>The text an element shows, or null.</summary>
        public static string Texto(Element e)
        {
            switch (e)
            {
                case Label l: return l.Text ?? l.FormattedText?.ToString();
                case Button b: return string.IsNullOrEmpty(b.Text) ? Fonte(b.ImageSource) : b.Text;
                case Entry x: return OuMarca(x.Text, x.Placeholder);
                case Editor x: return OuMarca(x.Text, x.Placeholder);
                case SearchBar x: return OuMarca(x.Text, x.Placeholder);
                case Switch x: return x.IsToggled ? "on" : "off";
                case CheckBox x: return x.IsChecked ? "on" : "off";
                case Slider x: return x.Value.ToString(CultureInfo.InvariantCulture);
                case Stepper x: return x.Value.ToString(CultureInfo.InvariantCulture);
                case Picker x: return x.SelectedIndex >= 0 && x.SelectedIndex < x.Items.Count ? x.Items[x.SelectedIndex] : OuMarca(null, x.Title);
                case DatePicker x: return x.Date.ToString(x.Format);
                case TimePicker x: return DateTime.Today.Add(x.Time).ToString(x.Format);
                case Image x: return Fonte(x.Source);
                case ImageButton x: return Fonte(x.Source);
                case ToolbarItem x: return x.Text;
                case TextCell x: return x.Text;
                case Page x when Multi(x): return x.Title;
                default: return null;
            }
        }

        /// <summary>What the phone's text fields would show: alike matching, whole and case-insensitive.</summary>
        public static bool Igual(string a, string b) =>
            a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.CurrentCultureIgnoreCase);

        #endregion

        #region Walking the shown tree

        /// <summary>The visible children of an element, in tree order (a ListView's rows are apart).</summary>
        public static IEnumerable<Element> Filhos(Element e)
        {
            if (e is ListView) return Enumerable.Empty<Element>();
            if (e is ContentPage cp) return cp.Content == null ? Enumerable.Empty<Element>() : new Element[] { cp.Content };
            if (e is ViewCell vc) return vc.View == null ? Enumerable.Empty<Element>() : new Element[] { vc.View };
            return e.LogicalChildren.Where(c => c is VisualElement);
        }

        static bool Visivel(Element e) => !(e is VisualElement v) || v.IsVisible;

        /// <summary>The visible elements under raiz (raiz included), with their depth.</summary>
        public static IEnumerable<(Element e, int nivel)> Arvore(Element raiz, int nivel = 0)
        {
            if (raiz == null || !Visivel(raiz)) yield break;
            yield return (raiz, nivel);
            foreach (var f in Filhos(raiz).ToList())
                foreach (var x in Arvore(f, nivel + 1))
                    yield return x;
        }

        /// <summary>The cells of a ListView as a renderer gets them (template applied, item bound).</summary>
        public static List<Cell> Linhas(ListView lista)
        {
            ITemplatedItemsList<Cell> itens = lista.TemplatedItems;
            var r = new List<Cell>();
            if (lista.IsGroupingEnabled)
            {
                for (int g = 0; g < itens.Count; g++)
                {
                    var grupo = itens.GetGroup(g);
                    for (int i = 0; i < grupo.Count; i++) r.Add(grupo[i]);
                }
            }
            else
            {
                for (int i = 0; i < itens.Count; i++) r.Add(itens[i]);
            }
            return r;
        }

        /// <summary>The texts a cell's template shows for its item (its labels).</summary>
        public static IEnumerable<string> TextosLinha(Cell c)
        {
            if (c is TextCell t) return new[] { t.Text, t.Detail }.Where(s => !string.IsNullOrEmpty(s));
            return Arvore(c).Select(x => x.e).OfType<Label>().Select(Texto).Where(s => !string.IsNullOrEmpty(s));
        }

        static bool Multi(Page p) => p.Parent is IPageContainer<Page> && !(p.Parent is NavigationPage);

        static string Aspas(string s) => "\"" + s.Replace("\r", "").Replace("\n", "\\n") + "\"";

        #endregion

        /// <summary>The text screen of the page in front.</summary>
        public static string Imprimir(Application app)
        {
            var sb = new StringBuilder();
            var pagina = Frente(app);
            if (pagina == null) return "== (no page) ==\n";
            var nomes = new Nomes();
            foreach (var p in Mostradas(app)) nomes.Ler(p);
            // A carousel or tabbed page is in front with its current child, which prints as its first line.
            var cabeca = Multi(pagina) ? (Page)pagina.Parent : pagina;
            sb.Append("== ").Append(cabeca.GetType().Name).Append(' ').Append(Aspas(cabeca.Title ?? "")).Append(" ==\n");
            var barra = Barra(app);
            if (barra.Count > 0)
                sb.Append("[toolbar] ").Append(string.Join(" ", barra.Select(t => nomes.De(t) ?? Aspas(t.Text ?? "")))).Append('\n');
            int topo = cabeca == pagina ? 1 : 0;
            foreach (var (e, nivel) in Arvore(pagina))
            {
                if (nivel < topo) continue;
                nomes.Ler(e);
                string recuo = new string(' ', 2 * (nivel - topo));
                sb.Append(recuo).Append(e.GetType().Name).Append(' ').Append(nomes.De(e) ?? "-");
                var texto = Texto(e);
                if (texto != null) sb.Append(' ').Append(Aspas(texto));
                sb.Append('\n');
                if (e is ListView lista)
                {
                    var linhas = Linhas(lista);
                    for (int i = 0; i < linhas.Count; i++)
                        sb.Append(recuo).Append("  [").Append(i).Append("] ")
                          .Append(string.Join(" ", TextosLinha(linhas[i]).Select(Aspas))).Append('\n');
                }
            }
            return sb.ToString();
        }

        /// <summary>The first visible element under raiz (in tree order) that the target names: its
        /// x:Name or field name, else the text it shows.</summary>
        public static Element Achar(Element raiz, string alvo, Nomes nomes, IEnumerable<Element> extras = null, Func<Element, bool> filtro = null)
        {
            var todos = Arvore(raiz).Select(x => x.e).Concat(extras ?? Enumerable.Empty<Element>())
                .Where(e => filtro == null || filtro(e)).ToList();
            foreach (var e in todos) nomes.Ler(e);
            return todos.FirstOrDefault(e => Igual(nomes.De(e), alvo))
                ?? todos.FirstOrDefault(e => Igual(Texto(e), alvo) || Igual(Marca(e), alvo));
        }

        static string Marca(Element e) => (e as Entry)?.Placeholder ?? (e as Editor)?.Placeholder ?? (e as SearchBar)?.Placeholder;
    }
}
