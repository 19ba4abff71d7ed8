// Stand-in for the shop server (not the real one): Empresa.svc and Produtos.svc, and the table of every method.
namespace MercadoServidor
{
    public partial class Estado
    {
        /// <summary>"Servico.svc/metodo" -> handler. Methods whose only caller in the app is dead code are left out.</summary>
        public Dictionary<string, Func<Requisicao, object>> Metodos() => new()
        {
            ["Empresa.svc/getFiliaisDaEmmpresa"] = GetFiliaisDaEmmpresa,
            ["Empresa.svc/getStatusEmpresa"] = GetStatusEmpresa,
            ["Empresa.svc/isEmpresaPossuiFiliais"] = r => Empresa(r.QInt("codEmpresa")) && D.Filiais.Count > 1,
            ["Empresa.svc/getTelefonesFilial"] = GetTelefonesFilial,
            ["Empresa.svc/getCidadesEstadoEntrega"] = GetCidadesEstadoEntrega,
            ["Empresa.svc/getCidadesEntrega"] = r => Empresa(r.QInt("codEmpresa")) ? D.Cidades.Select(c => $"{c.Nome} - {c.Uf}").ToList() : null,
            ["Empresa.svc/getEnderecosFiliais"] = r => Empresa(r.CorpoInt()) ? D.Filiais.Select(f => EnderecoResumidoJson(f.Endereco)).ToList() : null,
            ["Empresa.svc/getEnderecoFilial"] = r => Filial(r.CorpoInt()) is { } f ? EnderecoResumidoJson(f.Endereco) : null,
            ["Empresa.svc/getBanners"] = GetBanners,
            ["Empresa.svc/getClubeDesconto"] = GetClubeDesconto,
            ["Empresa.svc/getTermoDeUsoClubeDesconto"] = GetClubeDesconto,
            ["Empresa.svc/getValorMinimoEntregaRetiradaCidadesAsync"] = GetValorMinimoEntregaRetiradaCidades,
            ["Empresa.svc/getStatusModuloVoucher"] = r => Empresa(r.QInt("idEmpresa")) && D.Empresa.ModuloVoucher,
            ["Empresa.svc/getHorariosAtendimento"] = GetHorariosAtendimento,
            ["Empresa.svc/getHorariosEntrega"] = GetHorariosEntregaEmpresa,
            ["Empresa.svc/getTaxaEntrega"] = GetTaxaEntrega,
            ["Empresa.svc/setAcessoPlataforma"] = r => { Acessos.Add((r.Int("id_empresa"), r.Int("id_usuario"), r.Int("id_plataforma"))); return Empresa(r.Int("id_empresa")); },

            ["Produtos.svc/getHome"] = GetHome,
            ["Produtos.svc/getDepartamentos"] = r => Empresa(r.QInt("codEmpresa")) ? D.Departamentos.Select(d => new { CodDepartamento = d.Id, NomeDepartamento = d.Nome }).ToList() : null,
            ["Produtos.svc/getTodosProdutosBanner"] = GetTodosProdutosBanner,
            ["Produtos.svc/getSecoesDepartamento"] = GetSecoesDepartamento,
            ["Produtos.svc/getGruposComProdutos"] = GetGruposComProdutos,
            ["Produtos.svc/getProdutosGrupo"] = GetProdutosGrupo,
            ["Produtos.svc/getPesquisa"] = GetPesquisa,
            ["Produtos.svc/suggestion"] = Suggestion,
            ["Produtos.svc/SalvarTermoPesquisado"] = SalvarTermoPesquisado,
            ["Produtos.svc/getPalavrasMaisPesquisadas"] = GetPalavrasMaisPesquisadas,
            ["Produtos.svc/getTodosProdutosSecaoOfertas"] = GetTodosProdutosSecaoOfertas,
            ["Produtos.svc/getSecaoOfertasDepartamento"] = r => Empresa(r.QInt("codEmpresa")) ? SecaoOferta(r.QInt("codOfertaSecao"), r.QInt("departamentoId"), int.MaxValue) : null,
            ["Produtos.svc/getProduto"] = GetProduto,
            ["Produtos.svc/getProdutoResumido"] = r => Empresa(r.QInt("codEmpresa")) && Produto(r.QInt("codProdGenerico")) is { } p
                ? new { IdProdutoEmpresa = p.IdEmpresa, DescricaoProduto = p.Descricao ?? p.Nome } : null,

            ["Carrinho.svc/getProdutosCarrinhoDisufo"] = GetProdutosCarrinho,
            ["Carrinho.svc/addPedidoCarrinhoDifuso"] = AddPedidoCarrinho,
            ["Carrinho.svc/adicionaProdutoCarrinho"] = AdicionaProdutoCarrinho,
            ["Carrinho.svc/adicionaProdutoCarrinhoComDifuso"] = AdicionaProdutoCarrinho,
            ["Carrinho.svc/AtualizaQuantidadeCarrinho"] = AtualizaQuantidadeCarrinho,
            ["Carrinho.svc/RemoverProdutoCarrinho"] = RemoverProdutoCarrinho,
            ["Carrinho.svc/ajustaPrecoDeCompra"] = AjustaPrecoDeCompra,
            ["Carrinho.svc/recuperarCarrinhoAbandonado"] = RecuperarCarrinhoAbandonado,
            ["Carrinho.svc/setCarrinhoAbandonadoRecuperado"] = SetCarrinhoAbandonadoRecuperado,

            ["Pedidos.svc/getPedidoAsync"] = GetPedido,
            ["Pedidos.svc/cancelarPedido"] = CancelarPedido,
            ["Pedidos.svc/getPedidos"] = GetPedidos,
            ["Pedidos.svc/getFormasPagamentoOnline"] = GetFormasPagamentoOnline,
            ["Pedidos.svc/getFormasPagamentoGeralCliente"] = GetFormasPagamento,
            ["Pedidos.svc/getFormasPagamento"] = GetFormasPagamento,
            ["Pedidos.svc/validarVoucherPessoa"] = ValidarVoucherPessoa,
            ["Pedidos.svc/getMensagemCasoFalteProdutoPedido"] = r => D.CasoFalte.Select(CasoFalteJson).ToList(),
            ["Pedidos.svc/finalizaPedido"] = FinalizaPedido,
            ["Pedidos.svc/getTaxaEntregaPedido"] = GetTaxaEntregaPedido,
            ["Pedidos.svc/setComentarioPedido"] = SetComentarioPedido,
            ["Pedidos.svc/getHorarioRetirada"] = r => Filial(r.QInt("codFilial")) is { Retirada: true } f ? HorarioRetirada(f, DateTime.Now) : null,
            ["Pedidos.svc/getHorariosEntrega"] = GetHorariosEntrega,

            ["Pessoas.svc/cadastrarPessoaFisica"] = CadastrarPessoaFisica,
            ["Pessoas.svc/isExisteCadastroPessoaComEsse_CPF"] = r => CpfEmUso(r.Str("cpf"), 0),
            ["Pessoas.svc/atualizar"] = Atualizar,
            ["Pessoas.svc/clienteParticiparClube"] = ClienteParticiparClube,
            ["Pessoas.svc/getPessoa"] = r => Pessoa(r.CorpoInt()) is { } p ? PessoaJson(p) : null,
            ["Pessoas.svc/remover"] = Remover,
            ["Pessoas.svc/logar"] = Logar,
            ["Pessoas.svc/adicionaDispositivoPush"] = r => Pessoa(r.Int("codCliente")) is { } p && (p.Dispositivo = r.Str("appIdOneSignal")) != null,
            ["Pessoas.svc/desconectaDispositivoPush"] = r => Pessoa(r.Int("codCliente")) is { } p && (p.Dispositivo = null) == null,
            ["Pessoas.svc/SetMensagemNotificacaoLida"] = SetMensagemNotificacaoLida,
            ["Pessoas.svc/getQuantidadeMsgNaoLida"] = r => Pessoa(r.QInt("codPessoa")) is { } p ? Notificacoes(p).Count(n => !p.Lidas.Contains(n.Id)) : null,
            ["Pessoas.svc/getTodasNotificacoesPush"] = GetTodasNotificacoesPush,

            ["Enderecos.svc/isLimiteDistanciEntrega"] = r => Empresa(r.QInt("codEmpresa")) && D.Empresa.LimitaDistancia,
            ["Enderecos.svc/getEndereco"] = GetEndereco,
            ["Enderecos.svc/getEnderecos"] = r => Pessoa(r.CorpoInt()) is { } p ? Enderecos(p.Id).Select(EnderecoJson).ToList() : null,
            ["Enderecos.svc/novoEndereco"] = NovoEndereco,
            ["Enderecos.svc/isValidaDistanciEntregaEndereco"] = IsValidaDistanciaEntregaEndereco,
            ["Enderecos.svc/getPrincipal"] = r => Enderecos(r.CorpoInt()).FirstOrDefault(e => e.Principal) is { } e ? EnderecoResumidoJson(e) : null,
            ["Enderecos.svc/removerEndereco"] = RemoverEndereco,
            ["Enderecos.svc/setPrincipal"] = SetPrincipal,

            ["Favoritos.svc/getFavoritosDifuso"] = r => Pessoa(r.QInt("codUsuario")) is { } p
                ? p.Favoritos.Select(Produto).Where(x => x != null).Select(ProdutoJson).ToList() : null,
            ["Favoritos.svc/adicionar"] = AdicionarFavorito,
            ["Favoritos.svc/remover"] = r => Pessoa(r.Int("id_usuario")) is { } p && ProdutoEmpresa(r.Long("id_produto_empresa")) is { } x && p.Favoritos.Remove(x.Id),

            ["Receitas.svc/getCategorias"] = r => D.CategoriasReceita.Select(c => new { c.Id, NomeCategoria = c.Nome, UrlFoto = Imagem("receitas/categorias", c.Id) }).ToList(),
            ["Receitas.svc/getReceitasFavoritas"] = r => Pessoa(r.QInt("idCliente")) is { } p ? p.ReceitasFavoritas.Select(id => D.Receitas.Find(x => x.Id == id)).Where(x => x != null)
                .Select(x => new { Id = x.Id, IdFavorito = x.Id, NomeReceita = x.Nome, UrlFoto = Imagem("receitas", x.Id) }).ToList() : null,
            ["Receitas.svc/getReceitas"] = r => Receitas(D.Receitas.Where(x => x.Cat == r.QInt("idCategoria")), r.QInt("index"), r.QInt("quantidadeRetorno")),
            // the app reads null, not an empty list, as "no result" for a recipe search
            ["Receitas.svc/getPesquisa"] = r => D.Receitas.Where(x => Contem(x.Nome, r.Str("palavraPesquisar"))).ToList() is { Count: > 0 } achadas
                ? Receitas(achadas, r.Int("index"), r.Int("quantidadeRetorno")) : null,
        };

        #region Empresa.svc

        object GetFiliaisDaEmmpresa(Requisicao r) => D.Filiais.Where(f => Empresa(r.CorpoInt())).Select(f => new
        {
            IdEmpresa = D.Empresa.Id, IdFilial = f.Id, NomeFilial = f.Nome, Url = Base + "site", f.TelFixo, f.TelCelular,
            IsRetirada = f.Retirada, IsEntrega = f.Entrega, Endereco = EnderecoJson(f.Endereco),
            LogradouroNumero = $"{f.Endereco.Logradouro}, {f.Endereco.Numero}", BairroCidadeEstado = $"{f.Endereco.Bairro}, {f.Endereco.Cidade}-{f.Endereco.Uf}",
            IsControlaDistanciEntregaEndereco = D.Empresa.LimitaDistancia,
        }).ToList();

        object GetStatusEmpresa(Requisicao r) => !Empresa(r.QInt("codEmpresa")) ? null
            : new { Status = D.Empresa.Aberta, Titulo = D.Empresa.Aberta ? D.Empresa.Nome : D.Empresa.TituloFechada, Mensagem = D.Empresa.Aberta ? "" : D.Empresa.MensagemFechada };

        object GetTelefonesFilial(Requisicao r) => Filial(r.QInt("codFilial")) is { } f ? new { FixoTelefone = f.TelFixo ?? "", CelularTelefone = f.TelCelular ?? "" } : null;

        object GetCidadesEstadoEntrega(Requisicao r) => !Empresa(r.QInt("codEmpresa")) ? null
            : D.Cidades.Select(c => new { Cep = c.Cep == null ? null : CepFormatado(c.Cep), Cidade = c.Nome, Estado = c.Uf }).ToList();

        object GetBanners(Requisicao r) => !Empresa(r.QInt("codEmpresa")) ? null : D.Banners.Select(b => new
        {
            b.Id, b.Tipo, UrlImagem = Imagem("app/banners", b.Id), Url = Url(b.Url ?? "site"),
            Evento = b.Tipo != 0 ? null : new { b.Metodo, ParamentroInt = b.Int ?? 0, ParamentroString = b.Texto },
        }).ToList();

        object GetClubeDesconto(Requisicao r) => !Empresa(r.QInt("codEmpresa")) || D.Empresa.Clube == null ? null : new
        {
            CodigoClube = D.Empresa.Clube.Codigo, D.Empresa.Clube.Nome, Status = D.Empresa.Clube.Ativo,
            FrasePromocional = D.Empresa.Clube.Frase, TermosDeUso = D.Empresa.Clube.Termos,
        };

        /// <summary>Delivery and pickup rules of the branch, the minimum per delivery city and the person's addresses.</summary>
        object GetValorMinimoEntregaRetiradaCidades(Requisicao r)
        {
            var f = Filial(r.QInt("codFilial"));
            if (!Empresa(r.QInt("codEmpresa")) || f == null) return null;
            var principal = CidadeDe(f.Endereco.Cidade, f.Endereco.Uf);
            return new
            {
                Situacao = 1, ValorMinEntrega = (principal ?? D.Cidades.FirstOrDefault())?.Minimo ?? 0, ValorMinRetirada = f.MinimoRetirada,
                PermiteRetirada = f.Retirada, PermiteEntrega = f.Entrega && D.Cidades.Count > 0, TaxaConvenienciaRetirada = f.TaxaRetirada,
                Enderecos = Enderecos(r.QInt("codPessoa")).Select(EnderecoJson).ToList(),
                ValoresMinimiCompraCidadeEntrega = D.Cidades.Select(c => new { IdCidade = c.Id, IsCidadePrincipal = c == principal, ValorMinimoCompra = c.Minimo }).ToList(),
            };
        }

        static string Dia(int d) => char.ToUpper(PtBr.DateTimeFormat.DayNames[d][0]) + PtBr.DateTimeFormat.DayNames[d][1..];

        /// <summary>The branch's hours, one title a weekday from Sunday (the app takes the day from the position).
        /// A day open only in one week of the month (Mensal: weekday -> 1..5) gets that many "*" and VariacaoMensal.</summary>
        object GetHorariosAtendimento(Requisicao r) => Filial(r.QInt("codFilial")) is not { } f ? null : Enumerable.Range(0, 7).Select(d => new
        {
            Titulo = $"{Dia(d)}{new string('*', f.Mensal.GetValueOrDefault(d))}: {f.Abre} às {f.Fecha}",
            VariacaoMensal = f.Mensal.GetValueOrDefault(d),
        }).ToList();

        /// <summary>The delivery slots of each weekday that has deliveries.</summary>
        object GetHorariosEntregaEmpresa(Requisicao r) => !Empresa(r.QInt("codEmpresa")) ? null : Enumerable.Range(0, 7)
            .Where(d => !D.Entrega.DiasSemEntrega.Contains(d) && D.Filiais.Any(f => f.Entrega))
            .Select(d => new { DiaSemana = Dia(d), Titulo = D.Entrega.Faixas.Select(x => $"Das {x.Inicio} às {x.Fim}").ToList() }).ToList();

        /// <summary>The fee of each delivery city, one a line ("" when there is none).</summary>
        object GetTaxaEntrega(Requisicao r) => !Empresa(r.QInt("codEmpresa")) ? null : string.Join("\n", D.Cidades.Select(c =>
            $"{c.Nome} - {c.Uf}: {(c.Taxa > 0 ? Reais(c.Taxa) : "grátis")}{(c.IsentaAcima > 0 ? $" (grátis acima de {Reais(c.IsentaAcima)})" : "")}"));

        #endregion

        #region Produtos.svc

        /// <summary>The offer sections first (the app stops reading offers at the first other section), then the
        /// departments of the home list, each with the first products of its first group with products, the group
        /// its "VEJA MAIS" lists.</summary>
        object GetHome(Requisicao r)
        {
            if (!Empresa(r.QInt("codEmpresa"))) return null;
            var n = D.Empresa.ItensSecaoHome;
            var secoes = D.SecoesOferta.Select(s => SecaoOferta(s.Cod, 0, n)).ToList();
            foreach (var id in D.Home)
                if (Departamento(id) is { } d)
                {
                    var g = D.Grupos.Find(g => g.Dep == d.Id && D.Produtos.Any(p => p.Grupo == g.Id))?.Id ?? 0;
                    secoes.Add(Secao(d.Id, d.Nome, g, 0, d.Nome, d.Cor, D.Produtos.Where(p => p.Grupo == g).Take(n)));
                }
            return secoes;
        }

        object GetTodosProdutosBanner(Requisicao r) => Empresa(r.QInt("codEmpresa")) && D.Banners.Find(b => b.Id == r.QInt("codBanner")) is { } b
            ? b.Produtos.Select(Produto).Where(p => p != null).Select(ProdutoJson).ToList() : null;

        /// <summary>A department: its offer sections that have products, then one section per group with products.</summary>
        object GetSecoesDepartamento(Requisicao r)
        {
            var d = Departamento(r.QInt("departamentoId"));
            if (!Empresa(r.QInt("codEmpresa"))) return null;
            if (d == null) return new List<object>();
            var n = D.Empresa.ItensSecaoHome;
            var secoes = D.SecoesOferta.Where(s => ProdutosDoDepartamento(d.Id).Any(p => DoTipo(p, s.Cod))).Select(s => SecaoOferta(s.Cod, d.Id, n)).ToList();
            foreach (var g in D.Grupos.Where(g => g.Dep == d.Id))
            {
                var produtos = D.Produtos.Where(p => p.Grupo == g.Id).Take(n).ToList();
                if (produtos.Count > 0) secoes.Add(Secao(d.Id, d.Nome, g.Id, 0, g.Nome, d.Cor, produtos));
            }
            return secoes;
        }

        /// <summary>The department's groups that have products (the app puts its offer pseudo-groups above them itself).</summary>
        object GetGruposComProdutos(Requisicao r)
        {
            var dep = r.QInt("codDepartamento");
            if (!Empresa(r.QInt("codEmpresa"))) return null;
            return D.Grupos.Where(g => g.Dep == dep && D.Produtos.Any(p => p.Grupo == g.Id)).Select(g => new
            {
                CodGrupo = g.Id, NomeGrupo = g.Nome, IsOferta = false, IsOfertaExclusica = false, IsOfertaClube = false, IsOfertaAtacado = false,
            }).ToList();
        }

        /// <summary>One page (0-based) of a group; ordenacao 0 by name, 1 cheapest first, 2 dearest first.</summary>
        object GetProdutosGrupo(Requisicao r)
        {
            if (!Empresa(r.QInt("codEmpresa"))) return null;
            var g = Grupo(r.QInt("grupoId"));
            var quant = r.QInt("quant") > 0 ? r.QInt("quant") : 24;
            var produtos = D.Produtos.Where(p => p.Grupo == g?.Id);
            produtos = r.QInt("ordenacao") switch
            {
                1 => produtos.OrderBy(p => p.Preco),
                2 => produtos.OrderByDescending(p => p.Preco),
                _ => produtos.OrderBy(p => p.Nome, StringComparer.Create(new System.Globalization.CultureInfo("pt-BR"), true)),
            };
            var d = g == null ? null : Departamento(g.Dep);
            return Secao(d?.Id ?? 0, d?.Nome, g?.Id ?? 0, 0, g?.Nome, d?.Cor, produtos.Skip(Math.Max(0, r.QInt("pagina")) * quant).Take(quant));
        }

        /// <summary>Products whose name, group or department holds every word of the term, one section per department.</summary>
        object GetPesquisa(Requisicao r)
        {
            var termo = r.Str("termo_pesquisa");
            if (!Empresa(r.Int("cod_empresa"))) return null;
            Conta(termo);
            return D.Produtos.Where(p => Achado(p, termo)).GroupBy(p => Grupo(p.Grupo)?.Dep ?? 0)
                .Select(x => Departamento(x.Key) is { } d ? Secao(d.Id, d.Nome, 0, 0, d.Nome, d.Cor, x) : Secao(0, null, 0, 0, "Produtos", null, x)).ToList();
        }

        bool Achado(Produto p, string termo) =>
            Contem($"{p.Nome} {Grupo(p.Grupo)?.Nome} {Departamento(Grupo(p.Grupo)?.Dep ?? 0)?.Nome}", termo);

        /// <summary>Suggestions for what is being typed: matching groups first, then products.</summary>
        object Suggestion(Requisicao r)
        {
            var termo = r.Str("termo_pesquisa");
            if (!Empresa(r.Int("cod_empresa"))) return null;
            return D.Grupos.Where(g => Contem(g.Nome, termo) && D.Produtos.Any(p => p.Grupo == g.Id)).Select(g => new { label = g.Nome, value = g.Id, id = g.Id })
                .Concat(D.Produtos.Where(p => Contem(p.Nome, termo)).Select(p => new { label = p.Nome, value = p.Id, id = p.Id })).Take(10).ToList();
        }

        object SalvarTermoPesquisado(Requisicao r)
        {
            if (!Empresa(r.Int("cod_empresa"))) return false;
            Conta(r.Str("termo_pesquisa"));
            return true;
        }

        void Conta(string termo)
        {
            var t = (termo ?? "").Trim().ToLowerInvariant();
            if (t.Length > 0) TermosPesquisados[t] = TermosPesquisados.GetValueOrDefault(t) + 1;
        }

        object GetPalavrasMaisPesquisadas(Requisicao r) => !Empresa(r.QInt("codEmpresa")) ? null
            : TermosPesquisados.OrderByDescending(t => t.Value).Take(10).Select((t, i) => new { label = t.Key, value = t.Value, id = i + 1 }).ToList();

        /// <summary>codOferta 0/-1/-2/-3: every offer of that kind in the store; a department id: that department's offers.</summary>
        object GetTodosProdutosSecaoOfertas(Requisicao r)
        {
            if (!Empresa(r.QInt("codEmpresa"))) return null;
            var cod = r.QInt("codOferta");
            if (cod <= 0) return SecaoOferta(cod, 0, int.MaxValue);
            var d = Departamento(cod);
            return d == null ? null : Secao(d.Id, d.Nome, 0, 0, $"Ofertas - {d.Nome}", d.Cor, ProdutosDoDepartamento(d.Id).Where(p => p.Oferta), true, 0);
        }

        /// <summary>A banner gives the generic id (codProdEmpresa 0), a push the company id (codProdGenerico 0).</summary>
        object GetProduto(Requisicao r)
        {
            if (!Empresa(r.QInt("codEmpresa"))) return null;
            var generico = r.QInt("codProdGenerico");
            var p = generico > 0 ? Produto(generico) : long.TryParse(r.Q("codProdEmpresa"), out var e) ? ProdutoEmpresa(e) : null;
            return p == null ? null : ProdutoJson(p);
        }

        #endregion
    }
}
