// Stand-in for the shop server (not the real one): Carrinho.svc and Pedidos.svc. A cart is an open Pedido; placing
// it keeps the id, which the app then uses as the order's number.
namespace MercadoServidor
{
    public partial class Estado
    {
        #region Carrinho.svc

        /// <summary>The store's clock: this machine's time plus the app's hour offset ("difuso").</summary>
        static DateTime Agora(int difuso) => DateTime.Now.AddHours(difuso);

        /// <summary>A cart lives until the end of the store's day it was opened on (the app's "TEMPO LIMITE").</summary>
        Pedido Carrinho(int id) => D.Pedidos.Find(p => p.Id == id && p.Aberto && p.Data.Date >= Agora(p.Difuso).Date);

        int NovoId(IEnumerable<int> ids, int primeiro) => Math.Max(primeiro, ids.DefaultIfEmpty(0).Max() + 1);

        object GetProdutosCarrinho(Requisicao r) => Carrinho(r.QInt("codPedido")) is { } c ? c.Itens.Select((i, n) => ItemJson(c, i, n + 1)).ToList() : null;

        /// <summary>Quantity within stock and the per-customer limit (0 = none).</summary>
        static bool QuantidadeValida(Produto p, decimal qtd) => qtd > 0 && qtd <= p.Estoque && (p.Limite == 0 || qtd <= p.Limite);

        /// <summary>Puts a product in the cart (a new cart when id_pedido is 0 or no longer exists); the reply is the
        /// cart id, 0 when the cart's day is over, -1 when refused.</summary>
        object AdicionaProdutoCarrinho(Requisicao r)
        {
            var p = ProdutoEmpresa(r.Long("id_produto_empresa"));
            var qtd = r.Dec("quantidade");
            if (p == null || !QuantidadeValida(p, qtd)) return -1;
            var id = r.Int("id_pedido");
            var c = Carrinho(id);
            if (c == null && Pedido(id) is { Aberto: true }) return 0;
            if (c == null)
            {
                var pessoa = Pessoa(r.Int("id_usuario"));
                c = new Pedido
                {
                    Id = NovoId(D.Pedidos.Select(x => x.Id), 1001), Pessoa = pessoa?.Id ?? 0, Filial = Filial(r.Int("id_filial"))?.Id ?? D.Filiais[0].Id,
                    Difuso = r.Int("difuso"), Data = Agora(r.Int("difuso")), Aberto = true, Clube = pessoa?.Clube == true,
                };
                D.Pedidos.Add(c);
            }
            var item = c.Itens.Find(i => i.Produto == p.Id);
            if (item == null) c.Itens.Add(item = new Item { Produto = p.Id });
            item.Qtd = qtd;
            item.Obs = r.Str("observacao");
            return c.Id;
        }

        object AtualizaQuantidadeCarrinho(Requisicao r)
        {
            var c = Carrinho(r.Int("id_pedido"));
            var p = ProdutoEmpresa(r.Long("id_produto_empresa"));
            var qtd = r.Dec("quantidade");
            if (c == null || p == null || !QuantidadeValida(p, qtd)) return false;
            var item = c.Itens.Find(i => i.Produto == p.Id);
            if (item == null) c.Itens.Add(item = new Item { Produto = p.Id });
            item.Qtd = qtd;
            item.Obs = r.Str("observacao") ?? item.Obs;
            return true;
        }

        object RemoverProdutoCarrinho(Requisicao r)
        {
            var p = ProdutoEmpresa(r.Long("id_produto_empresa"));
            return Carrinho(r.Int("id_pedido")) is { } c && p != null && c.Itens.RemoveAll(i => i.Produto == p.Id) > 0;
        }

        /// <summary>Club prices apply to the cart when the app says the customer is a member and the person on the cart is one.</summary>
        object AjustaPrecoDeCompra(Requisicao r)
        {
            var c = Carrinho(r.QInt("codPedidoCarrinho"));
            if (c == null) return false;
            var antes = c.Clube;
            c.Clube = r.QBool("isClienteParticipaClube") && (Pessoa(c.Pessoa)?.Clube ?? true) && D.Empresa.Clube?.Ativo == true;
            return c.Itens.Count > 0 && c.Clube != antes;
        }

        /// <summary>The request names no person: the latest open cart with products at that branch, not yet recovered.</summary>
        object RecuperarCarrinhoAbandonado(Requisicao r) => !Empresa(r.Int("id_empresa")) ? 0
            : D.Pedidos.Where(p => p.Filial == r.Int("id_filial") && !p.Recuperado && p.Itens.Count > 0 && Carrinho(p.Id) != null)
                .Select(p => p.Id).DefaultIfEmpty(0).Max();

        object SetCarrinhoAbandonadoRecuperado(Requisicao r) => Carrinho(r.Int("id_pedido")) is { } c && (c.Recuperado = true);

        /// <summary>Re-order: the old order's items go into the current cart (reply 0: keep it) or into a new one (its id).</summary>
        object AddPedidoCarrinho(Requisicao r)
        {
            var velho = Pedido(r.QInt("codVelhoPedido"));
            if (velho == null || velho.Aberto) return -1;
            var c = Carrinho(r.QInt("codPedidoCarrinho"));
            var novo = c == null;
            if (novo)
            {
                c = new Pedido
                {
                    Id = NovoId(D.Pedidos.Select(x => x.Id), 1001), Pessoa = velho.Pessoa, Filial = Filial(r.QInt("codFilial"))?.Id ?? velho.Filial,
                    Difuso = r.QInt("difuso"), Data = Agora(r.QInt("difuso")), Aberto = true, Clube = Pessoa(velho.Pessoa)?.Clube == true,
                };
            }
            foreach (var i in velho.Itens)
            {
                var p = Produto(i.Produto);
                if (p == null || p.Estoque <= 0) continue;
                var qtd = Math.Min(i.Qtd, p.Limite > 0 ? Math.Min(p.Limite, p.Estoque) : p.Estoque);
                var item = c.Itens.Find(x => x.Produto == p.Id);
                if (item == null) c.Itens.Add(new Item { Produto = p.Id, Qtd = qtd, Obs = i.Obs });
                else item.Qtd = Math.Max(item.Qtd, qtd);
            }
            if (c.Itens.Count == 0) return -1;
            if (novo) D.Pedidos.Add(c);
            return novo ? c.Id : 0;
        }

        #endregion

        #region Pedidos.svc

        IEnumerable<Notificacao> Notificacoes(Pessoa p) => D.Notificacoes.Where(n => n.Pessoa == 0 || n.Pessoa == p.Id).OrderByDescending(n => n.Data);

        void Notificar(int pessoa, string assunto, string mensagem) => D.Notificacoes.Add(new Notificacao
        {
            Id = NovoId(D.Notificacoes.Select(n => n.Id), 1), Pessoa = pessoa, Assunto = assunto, Mensagem = mensagem, Data = DateTime.Now,
        });

        object GetPedidos(Requisicao r)
        {
            var pessoa = Pessoa(r.CorpoInt());
            if (pessoa == null) return null;
            return D.Pedidos.Where(p => p.Pessoa == pessoa.Id && !p.Aberto).OrderByDescending(p => p.Data).Select(p => new
            {
                IdPedido = p.Id, DataPedido = p.Data.ToString("dd/MM/yyyy HH:mm"), StatusPedido = p.Status, TotalPedido = Reais(p.Total), IsRetirarLoja = p.Retirada,
            }).ToList();
        }

        object GetPedido(Requisicao r)
        {
            var p = Pedido(r.CorpoInt());
            if (p == null || p.Aberto) return null;
            return new
            {
                CodPedido = p.Id, DataPedido = p.Data.ToString("dd/MM/yyyy HH:mm"), FormaPagamento = p.Forma ?? "", TaxaEntregaOuRetirada = Reais(p.Taxa),
                TotalCompra = Reais(Subtotal(p)), TotalPedido = Reais(p.Total), IsRetirarLoja = p.Retirada, StatusPedido = p.Status,
                MotivoCancelamento = p.Motivo ?? "", Produtos = p.Itens.Select((i, n) => ItemJson(p, i, n + 1)).ToList(),
                ValorResultadoVoucher = p.Desconto > 0 ? "- " + Reais(p.Desconto) : "", MensagemResultadoVoucher = p.MensagemVoucher ?? "",
            };
        }

        /// <summary>An order can be cancelled until it is delivered (status 0 to 2); its stock goes back.</summary>
        object CancelarPedido(Requisicao r)
        {
            var p = Pedido(r.Int("codPedido"));
            if (p == null || p.Aberto || p.Status < 0 || p.Status > 2) return false;
            p.Status = -1;
            p.Motivo = string.IsNullOrWhiteSpace(r.Str("mensagemMotivo")) ? "Cancelado pelo cliente" : r.Str("mensagemMotivo").Trim();
            foreach (var i in p.Itens) if (Produto(i.Produto) is { } x) x.Estoque += i.Qtd;
            Notificar(p.Pessoa, $"Seu pedido {p.Id} foi cancelado", p.Motivo);
            return true;
        }

        object SetComentarioPedido(Requisicao r) => Pedido(r.Int("codPedido")) is { Aberto: false } p && (p.Comentario = r.Str("comentario") ?? "") != null;

        object GetFormasPagamentoOnline(Requisicao r) => !Empresa(r.QInt("codEmpresa")) ? null : D.FormasOnline.Select(f => new
        {
            IdOperadoraCartao = f.Id, f.Nome, UrlBandera = Imagem("pagamento/online", f.Id), IsPagarAgora = f.PagarAgora,
            Mensagens = f.Mensagens.Select(m => new { Mensagem = m.Texto, IsNegrito = m.Negrito, TamanhoFonte = m.Fonte }).ToList(),
            formasPagamento = f.Bandeiras.Select((b, i) => new { CodFormaPagamento = i + 1, NomeFormaPagamento = b, Troco = false, UrlFormaPagamento = $"{Base}img/pagamento/{b}.png", TaxaEntrega = 0m, SeuTroco = 0m }).ToList(),
        }).ToList();

        /// <summary>Payment on delivery or at pickup; "permiteEntrega" carries the pickup flag, as the app sends it.</summary>
        object GetFormasPagamento(Requisicao r)
        {
            if (!Empresa(r.QInt("codEmpresa"))) return null;
            var retirada = r.QBool("permiteEntrega");
            return D.FormasPagamento.Where(f => retirada ? f.Retirada : f.Entrega).Select(f => new
            {
                CodFormaPagamento = f.Cod, NomeFormaPagamento = f.Nome, f.Troco, UrlFormaPagamento = Imagem("pagamento", f.Cod), TaxaEntrega = 0m, SeuTroco = 0m,
            }).ToList();
        }

        static object CasoFalteJson(CasoFalte c) => new { c.Id, c.Mensagem, c.Complemento, SupItens = c.Itens?.Select(CasoFalteJson).ToList() };

        /// <summary>A voucher's status for this person, purchase and mode, as the app's StatusVoucher reads it.</summary>
        int StatusVoucher(Voucher v, Pessoa pessoa, bool retirada, int endereco, decimal valor)
        {
            if (pessoa == null) return -1;
            if (v == null) return 0;
            if (v.Validade.Date < DateTime.Today) return 2;
            if (v.UsadoPor.Contains(pessoa.Id)) return 4;
            if (v.Servico == 1 && retirada || v.Servico == 2 && !retirada) return 6;
            if (!retirada && v.Cidades != null)
            {
                var e = D.Enderecos.Find(x => x.Id == endereco && x.Pessoa == pessoa.Id);
                if (e == null || !v.Cidades.Contains(CidadeDe(e.Cidade, e.Uf)?.Id ?? 0)) return 5;
            }
            if (valor < (retirada ? v.MinRetirada : v.MinEntrega)) return 3;
            return 1;
        }

        Voucher VoucherDoCodigo(string codigo) => D.Vouchers.Find(v => string.Equals(v.Codigo, (codigo ?? "").Trim(), StringComparison.OrdinalIgnoreCase));

        object ValidarVoucherPessoa(Requisicao r)
        {
            var v = VoucherDoCodigo(r.Str("CodigoCupom"));
            var pessoa = Pessoa(r.Int("IdPessoa"));
            var status = Empresa(r.Int("IdEmpresa")) ? StatusVoucher(v, pessoa, r.Bool("IsRetirada"), r.Int("IdEnderecoSelecionado"), r.Dec("ValorTotalCompra")) : -1;
            return new
            {
                Id = v?.Id ?? 0, IsUtilizado = status == 4, DataVencimento = v?.Validade ?? DateTime.MinValue, TipoDesconto = v?.Tipo ?? 0,
                PercentualDesconto = v?.Percentual ?? 0, ValorDesconto = v?.Valor ?? 0, ValorMinimoCompraRetirada = v?.MinRetirada ?? 0, ValorMinimoCompraEntrega = v?.MinEntrega ?? 0,
                cidadesEntrega = D.Cidades.Select(c => new
                {
                    IsPermiteVoucher = v?.Cidades == null || v.Cidades.Contains(c.Id), ValorMinimoCompra = Math.Max(c.Minimo, v?.MinEntrega ?? 0), IdCidade = c.Id, NomeCidade = c.Nome,
                }).ToList(),
                statusVoucher = status,
            };
        }

        /// <summary>The delivery fee of the address's city, waived above the city's free-delivery value.</summary>
        (decimal taxa, bool isenta, Cidade cidade) Taxa(Pedido c, Endereco e)
        {
            var cidade = e == null ? null : CidadeDe(e.Cidade, e.Uf);
            if (cidade == null) return (0, false, null);
            var isenta = cidade.IsentaAcima > 0 && Subtotal(c) >= cidade.IsentaAcima;
            return (isenta ? 0 : cidade.Taxa, isenta, cidade);
        }

        object GetTaxaEntregaPedido(Requisicao r)
        {
            var c = Carrinho(r.QInt("codPedido"));
            var e = D.Enderecos.Find(x => x.Id == r.QInt("codEnderecoCliente"));
            if (c == null || e == null || Filial(r.QInt("codFilial")) is not { Entrega: true }) return null;
            var (taxa, isenta, cidade) = Taxa(c, e);
            if (cidade == null) return null;
            return new
            {
                TipoTaxaEntrega = 1, TaxaEntrega = taxa, IsRegraIsentaTaxaEntrega = isenta, Ttitulo_IsentaTaxaEntrega = isenta ? "Entrega grátis!" : "",
                Mensagem_IsentaTaxaEntrega = isenta ? $"Compras a partir de {Reais(cidade.IsentaAcima)} têm entrega grátis em {cidade.Nome}." : "",
            };
        }

        /// <summary>Earliest pickup: now plus the branch's preparation time, on the half hour, within opening hours.</summary>
        static DateTime HorarioRetirada(Filial f, DateTime agora)
        {
            var t = agora.AddMinutes(f.PreparoMin);
            t = t.Date.AddMinutes(Math.Ceiling(t.TimeOfDay.TotalMinutes / 30) * 30);
            if (t.TimeOfDay < Hora(f.Abre)) t = t.Date + Hora(f.Abre);
            if (t.TimeOfDay > Hora(f.Fecha)) t = t.Date.AddDays(1) + Hora(f.Abre);
            return t;
        }

        /// <summary>Delivery slots of the chosen day: none on days without delivery or in the past; today only the slots
        /// that start after the lead time.</summary>
        object GetHorariosEntrega(Requisicao r)
        {
            var dia = r.Data("data_selecionada").Date;
            var agora = Agora(r.Int("dif_fuso"));
            if (Filial(r.Int("cod_filial")) is not { Entrega: true } || dia < agora.Date || D.Entrega.DiasSemEntrega.Contains((int)dia.DayOfWeek)) return new List<object>();
            return D.Entrega.Faixas.Where(f => dia > agora.Date || Hora(f.Inicio) >= agora.TimeOfDay.Add(TimeSpan.FromMinutes(D.Entrega.AntecedenciaMin))).Select(f => new
            {
                DataSelecionada = dia, CodHorarioAgendamento = f.Cod, FaixaHoraInicial = f.Inicio, FaixaHoraFinal = f.Fim, DiaSelecinado = dia.Day,
                TextoHorario = $"Das {f.Inicio} às {f.Fim}",
            }).ToList();
        }

        /// <summary>Places the cart as an order, priced by the server: reply the order id (= the cart id), or below 0 when
        /// refused (-1 bad cart/person/address, -2 under the minimum, -3 online payment not approved, -4 voucher no longer valid).</summary>
        object FinalizaPedido(Requisicao r)
        {
            var c = Carrinho(r.Int("id_pedido"));
            var pessoa = Pessoa(r.Int("id_usuario"));
            var filial = Filial(r.Int("id_filial"));
            var retirada = r.Bool("is_retirar_loja");
            if (c == null || c.Itens.Count == 0 || pessoa == null || filial == null || (retirada ? !filial.Retirada : !filial.Entrega)) return -1;
            c.Clube = pessoa.Clube;
            var subtotal = Subtotal(c);
            var endereco = retirada ? null : D.Enderecos.Find(e => e.Id == r.Int("id_endereco_cliente") && e.Pessoa == pessoa.Id);
            var (taxa, _, cidade) = retirada ? (filial.TaxaRetirada, false, null) : Taxa(c, endereco);
            if (!retirada && cidade == null) return -1;
            if (subtotal < (retirada ? filial.MinimoRetirada : cidade.Minimo)) return -2;
            var online = r.Bool("is_pagamento_pre_autorizado");
            if (online && !PagamentosAprovados.ContainsKey(c.Id)) return -3;

            decimal desconto = 0;
            Voucher v = null;
            if (r.Int("id_voucher") > 0)
            {
                v = D.Vouchers.Find(x => x.Id == r.Int("id_voucher"));
                if (StatusVoucher(v, pessoa, retirada, endereco?.Id ?? 0, subtotal) != 1) return -4;
                desconto = Math.Round(v.Tipo switch { 1 or 3 => subtotal * v.Percentual / 100, 2 => Math.Min(v.Valor, subtotal), _ => taxa }, 2);
                v.UsadoPor.Add(pessoa.Id);
            }

            foreach (var i in c.Itens)
            {
                var p = Produto(i.Produto);
                i.Preco = PrecoCobrado(c, p, i.Qtd);
                p.Estoque = Math.Max(0, p.Estoque - i.Qtd);
            }
            var data = r.Data("data_entrega");
            c.Aberto = false;
            c.Status = 0;
            c.Pessoa = pessoa.Id;
            c.Filial = filial.Id;
            c.Data = DateTime.Now;
            c.Retirada = retirada;
            c.Endereco = endereco?.Id ?? 0;
            c.PagoOnline = online;
            c.Forma = online ? D.FormasOnline.Find(f => f.Id == r.Int("id_operadora_cartao"))?.Nome ?? "Pagamento online" : r.Str("nome_forma_pagamento");
            c.Troco = r.Dec("troco");
            c.Horario = retirada ? $"{data:dd/MM/yyyy} a partir das {r.Duracao("hora_retirada"):hh\\:mm}" : $"{data:dd/MM/yyyy} {r.Str("horario_agendado")}";
            c.Taxa = taxa;
            c.Desconto = desconto;
            c.Voucher = v?.Id;
            c.MensagemVoucher = v == null ? null : $"Cupom {v.Codigo} aplicado";
            c.Total = subtotal + taxa - desconto;
            Notificar(pessoa.Id, $"Recebemos seu pedido {c.Id}", $"Total {Reais(c.Total)}. {(retirada ? "Retirada" : "Entrega")} em {c.Horario}.");
            return c.Id;
        }

        #endregion
    }
}
