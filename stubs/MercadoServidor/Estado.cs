// Stand-in for the shop server (not the real one): its state, read from dados.json at each start and then
// changed by the requests. One Estado per running server; every request runs under its lock.
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MercadoServidor
{
    #region Dados (the layout of dados.json)

    public class Dados
    {
        public EmpresaDados Empresa;
        public List<Filial> Filiais = new();
        public Entrega Entrega;
        public List<Cidade> Cidades = new();
        public List<EnderecoCep> Logradouros = new();
        public List<Departamento> Departamentos = new();
        public List<Grupo> Grupos = new();
        public List<Produto> Produtos = new();
        public List<SecaoOferta> SecoesOferta = new();
        public List<int> Home = new();
        public List<Banner> Banners = new();
        public List<string> Palavras = new();
        public List<Forma> FormasPagamento = new();
        public List<FormaOnline> FormasOnline = new();
        public List<Voucher> Vouchers = new();
        public List<CasoFalte> CasoFalte = new();
        public List<Categoria> CategoriasReceita = new();
        public List<Receita> Receitas = new();
        public List<Notificacao> Notificacoes = new();
        public List<Pessoa> Pessoas = new();
        public List<Endereco> Enderecos = new();
        public List<Pedido> Pedidos = new();
    }

    public class EmpresaDados
    {
        public int Id; public string Nome, TituloFechada, MensagemFechada;
        public bool Aberta = true, LimitaDistancia, ModuloVoucher;
        public decimal DistanciaMaximaKm; public int ItensSecaoHome = 10;
        public Clube Clube;
    }
    public class Clube { public int Codigo; public string Nome, Frase, Termos; public bool Ativo; }
    public class Filial
    {
        public int Id; public string Nome, TelFixo, TelCelular, Abre = "08:00", Fecha = "20:00";
        public bool Entrega, Retirada; public decimal TaxaRetirada, MinimoRetirada; public int PreparoMin;
        public Endereco Endereco;
        public Dictionary<int, short> Mensal = new();
    }
    public class Entrega { public List<Faixa> Faixas = new(); public List<int> DiasSemEntrega = new(); public int AntecedenciaMin; }
    public class Faixa { public int Cod; public string Inicio, Fim; }
    public class Cidade { public int Id; public string Nome, Uf, Cep; public decimal Minimo, Taxa, IsentaAcima; }
    public class EnderecoCep { public string Cep, Logradouro, Complemento, Bairro, Cidade, Uf; public decimal Km; }
    public class Departamento { public int Id; public string Nome, Cor; }
    public class Grupo { public int Id, Dep; public string Nome; }
    public class Produto
    {
        public int Id, Grupo; public string Nome, Descricao;
        public decimal Preco, De, Clube, Atacado, QtdAtacado, Gramagem, Limite, Estoque = 50;
        public bool Exclusivo, Kg;
        public long IdEmpresa => 94_000_000L + Id;
        public bool Oferta => De > Preco;
    }
    public class SecaoOferta { public int Cod; public string Nome, Cor; }
    public class Banner { public int Id, Tipo, Metodo; public int? Int; public string Texto, Url; public List<int> Produtos = new(); }
    public class Forma { public int Cod; public string Nome; public bool Troco, Entrega = true, Retirada = true; }
    public class FormaOnline { public int Id; public string Nome; public bool PagarAgora; public List<string> Bandeiras = new(); public List<Mensagem> Mensagens = new(); }
    public class Mensagem { public string Texto; public bool Negrito; public int Fonte = 14; }
    public class Voucher
    {
        public int Id, Tipo, Servico; public string Codigo; public DateTime Validade;
        public decimal Percentual, Valor, MinEntrega, MinRetirada;
        public List<int> Cidades, UsadoPor = new();
    }
    public class CasoFalte { public short Id; public string Mensagem, Complemento; public List<CasoFalte> Itens; }
    public class Categoria { public int Id; public string Nome; }
    public class Receita { public int Id, Cat; public string Nome; }
    public class Notificacao { public int Id, Pessoa; public string Assunto, Mensagem; public DateTime Data; }
    public class Pessoa
    {
        public int Id; public string Nome, Email, Senha, Cpf, Nascimento, TelFixo, TelCelular;
        public bool Ativo = true, Clube, Publicidade;
        public List<int> Favoritos = new(); public List<int> ReceitasFavoritas = new();
        public HashSet<int> Lidas = new(); public Dictionary<int, DateTime> DataLeitura = new();
        public string Dispositivo;
    }
    public class Endereco
    {
        public int Id, Pessoa; public string Cep, Logradouro, Numero, Bairro, Complemento, Observacao, Cidade, Uf;
        public bool Principal;
    }
    /// <summary>A cart (Aberto) and, once finalised, the order: both share the id, as the app expects.</summary>
    public class Pedido
    {
        public int Id, Pessoa, Filial, Status, Endereco, Difuso;
        public DateTime Data;
        public bool Aberto, Retirada, Clube, Recuperado, PagoOnline;
        public string Forma, Motivo, Comentario, Horario;
        public decimal Taxa, Troco, Desconto, Total;
        public int? Voucher;
        public string MensagemVoucher;
        public List<Item> Itens = new();
    }
    public class Item { public int Produto; public decimal Qtd, Preco; public string Obs; }

    #endregion

    /// <summary>The running state and the helpers every service shares.</summary>
    public partial class Estado
    {
        public readonly object Trava = new();
        public readonly Dados D;
        public readonly Dictionary<int, decimal> PagamentosAprovados = new();
        public readonly Dictionary<string, int> TermosPesquisados = new();
        public readonly List<(int Empresa, int Usuario, int Plataforma)> Acessos = new();
        static readonly CultureInfo PtBr = new("pt-BR");

        public Estado(string arquivo)
        {
            var opcoes = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };
            D = JsonSerializer.Deserialize<Dados>(File.ReadAllText(arquivo), opcoes);
            foreach (var l in D.Logradouros) l.Logradouro ??= "";
            foreach (var p in D.Pedidos)
                foreach (var i in p.Itens)
                    if (i.Preco == 0) i.Preco = Produto(i.Produto)?.Preco ?? 0;
            foreach (var p in D.Pedidos) p.Total = Subtotal(p) + p.Taxa - p.Desconto;
            foreach (var t in D.Palavras) TermosPesquisados[t] = 0;
        }

        #region Lookups

        public Produto Produto(int id) => D.Produtos.Find(p => p.Id == id);
        public Produto ProdutoEmpresa(long id) => D.Produtos.Find(p => p.IdEmpresa == id);
        public Pessoa Pessoa(int id) => D.Pessoas.Find(p => p.Id == id && p.Ativo);
        public Filial Filial(int id) => D.Filiais.Find(f => f.Id == id);
        public Pedido Pedido(int id) => D.Pedidos.Find(p => p.Id == id);
        public Grupo Grupo(int id) => D.Grupos.Find(g => g.Id == id);
        public Departamento Departamento(int id) => D.Departamentos.Find(d => d.Id == id);
        public bool Empresa(int id) => id == D.Empresa.Id;
        public Cidade CidadeDe(string nome, string uf) =>
            D.Cidades.Find(c => Igual(c.Nome, nome) && (string.IsNullOrEmpty(uf) || Igual(c.Uf, uf)));
        public EnderecoCep LogradouroDoCep(string cep) => D.Logradouros.Find(l => l.Cep == Digitos(cep));
        public IEnumerable<Produto> ProdutosDoDepartamento(int dep) => D.Produtos.Where(p => Grupo(p.Grupo)?.Dep == dep);

        #endregion

        #region Offer kinds (section codes 0 ofertas, -1 exclusivas, -2 clube, -3 atacado, as AppData reads them)

        public static bool DoTipo(Produto p, int cod) => Math.Abs(cod) switch
        {
            0 => p.Oferta && !p.Exclusivo,
            1 => p.Exclusivo,
            2 => p.Clube > 0,
            _ => p.Atacado > 0,
        };

        /// <summary>A section of offer products of one kind (code), optionally of one department.</summary>
        public object SecaoOferta(int cod, int dep, int max)
        {
            cod = -Math.Abs(cod);
            var s = D.SecoesOferta.Find(x => x.Cod == cod);
            if (s == null) return null;
            var produtos = D.Produtos.Where(p => DoTipo(p, cod) && (dep == 0 || Grupo(p.Grupo)?.Dep == dep)).Take(max);
            var d = Departamento(dep);
            return Secao(dep, d?.Nome, 0, cod, d == null ? s.Nome : $"{s.Nome} - {d.Nome}", s.Cor, produtos, true, cod);
        }

        public object Secao(int dep, string nomeDep, int grupo, int codOferta, string nome, string cor, IEnumerable<Produto> produtos, bool oferta = false, int tipo = 1) => new
        {
            CodDepartamento = dep, NomeDepartamento = nomeDep, CodGrupo = grupo, CodOfertaSecao = codOferta, NomeSecao = nome,
            Produtos = produtos.Select(ProdutoJson).ToList(), CorSecao = cor,
            SecaoIsOfertas = oferta, SecaoIsExclusivos = oferta && tipo == -1, SecaoIsClube = oferta && tipo == -2, SecaoIsAtacado = oferta && tipo == -3,
        };

        #endregion

        #region Reply shapes shared by several services

        public string Base;   // the stand-in's own address, ending in "/"
        public string Url(string caminho) => caminho == null ? null : caminho.StartsWith("http") ? caminho : Base + caminho;
        public string Imagem(string tipo, int id) => $"{Base}img/{tipo}/{id}.png";

        public object ProdutoJson(Produto p) => new
        {
            IdProdutoEmpresa = p.IdEmpresa, IdProdutoGenerico = p.Id, NomeProduto = p.Nome,
            PrecoRiscado = p.Oferta ? Reais(p.De) : null, PrecoExibidoDecimal = p.Preco,
            PrecoAtacado = p.Atacado, QuantidadeAtacado = p.QtdAtacado, UrlImagem = Imagem("app/produtos", p.Id),
            IsOferta = p.Oferta, IsExclusivo = p.Exclusivo, PrecoClube = p.Clube, IsAtacado = p.Atacado > 0, IsClube = p.Clube > 0,
            TipoUnidade = p.Kg ? 2 : 1, Estoque = p.Estoque, GramagemPadrao = p.Gramagem > 0 ? p.Gramagem : p.Kg ? 0.5m : 1m,
            QuantPorCliente = p.Limite,
        };

        /// <summary>A cart or order line with the product's current club and wholesale fields (the app applies those
        /// prices itself). Open carts show the catalogue price; finalised orders show the unit price that was charged.</summary>
        public object ItemJson(Pedido pedido, Item i, int n)
        {
            var p = Produto(i.Produto);
            var preco = pedido.Aberto ? p.Preco : i.Preco;
            return new
            {
                IdProdPed = n, IdProdutoEmpresa = p.IdEmpresa, IdProdutoGenerico = p.Id, NomeProduto = p.Nome, DescricaoProduto = p.Descricao ?? p.Nome,
                PrecoProduto = preco, PrecoExibido = Reais(preco), IsClube = p.Clube > 0, IsExclusivo = p.Exclusivo,
                PrecoClube = p.Clube, PrecoAtacado = p.Atacado, PrecoRiscado = p.Oferta ? Reais(p.De) : null,
                Quantidade = i.Qtd, QuantidadeAtacado = p.QtdAtacado, GramagemPadrao = p.Gramagem > 0 ? p.Gramagem : p.Kg ? 0.5m : 1m,
                QuantPorCliente = p.Limite, Estoque = p.Estoque, IsOferta = p.Oferta, IsAtacado = p.Atacado > 0,
                UrlImagem = Imagem("app/produtos", p.Id), TipoUnidade = p.Kg ? 2 : 1, Observacao = i.Obs,
            };
        }

        public object EnderecoJson(Endereco e) => new
        {
            EnderecoId = e.Id, Logradouro = e.Logradouro, Numero = e.Numero, CEP = e.Cep, Bairro = e.Bairro, Complemento = e.Complemento ?? "",
            Observacao = e.Observacao, IsPrincipal = e.Principal, IdCidade = CidadeDe(e.Cidade, e.Uf)?.Id ?? 0, Cidade = e.Cidade, Estado = e.Uf,
            LogradouroNumero = $"{e.Logradouro}, {e.Numero}", BairroCidadeEstado = $"{e.Bairro}, {e.Cidade}-{e.Uf}",
        };

        public object EnderecoResumidoJson(Endereco e) => new
        {
            CodEmpresa = D.Empresa.Id, CodEndereco = e.Id, Cep = CepFormatado(e.Cep), Logradouro = e.Logradouro, Bairro = e.Bairro, Cidade = e.Cidade,
            NomeEstado = e.Uf, SiglaEstado = e.Uf, LogradouroNumero = $"{e.Logradouro}, {e.Numero}", BairroCidadeEstado = $"{e.Bairro}, {e.Cidade}-{e.Uf}",
            CidadeEstadoCep = $"{e.Cidade}-{e.Uf}, {CepFormatado(e.Cep)}",
        };

        #endregion

        #region Prices (the server's own pricing: wholesale from the quantity, club for members)

        public decimal PrecoCobrado(Pedido pedido, Produto p, decimal qtd)
        {
            if (p.Atacado > 0 && p.QtdAtacado > 0 && qtd >= p.QtdAtacado) return p.Atacado;
            if (p.Clube > 0 && pedido.Clube && D.Empresa.Clube?.Ativo == true) return p.Clube;
            return p.Preco;
        }

        /// <summary>The lines' sum, each line rounded to cents half away from zero as the app shows it.</summary>
        public decimal Subtotal(Pedido pedido) => pedido.Itens.Sum(i => Math.Round(i.Qtd * (pedido.Aberto ? PrecoCobrado(pedido, Produto(i.Produto), i.Qtd) : i.Preco), 2, MidpointRounding.AwayFromZero));

        #endregion

        #region Text helpers

        public static string Reais(decimal v) => "R$ " + v.ToString("N2", PtBr);
        public static string Digitos(string s) => new((s ?? "").Where(char.IsDigit).ToArray());
        public static string CepFormatado(string cep) { var d = Digitos(cep); return d.Length == 8 ? d[..5] + "-" + d[5..] : d; }
        public static string SemAcento(string s)
        {
            var f = (s ?? "").Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
            return new string(f.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
        }
        public static bool Igual(string a, string b) => SemAcento(a) == SemAcento(b);
        /// <summary>Every word of the term appears in the text (accents and case ignored).</summary>
        public static bool Contem(string texto, string termo)
        {
            var t = SemAcento(texto);
            var palavras = SemAcento(termo).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return palavras.Length > 0 && palavras.All(t.Contains);
        }
        public static TimeSpan Hora(string hhmm) => TimeSpan.ParseExact(hhmm, @"hh\:mm", CultureInfo.InvariantCulture);

        #endregion
    }
}
