// Stand-in for the shop server (not the real one): Pessoas.svc, Enderecos.svc, Favoritos.svc and the recipe lists.
// The server keeps the passwords, as the app expects (logar/getPessoa give them back).
namespace MercadoServidor
{
    public partial class Estado
    {
        #region Pessoas.svc

        static object PessoaJson(Pessoa p) => new
        {
            p.Id, p.Nome, p.Email, p.Senha, CPF = p.Cpf, DataNascimento = p.Nascimento, p.TelFixo, p.TelCelular,
            IsParticiparClube = p.Clube, IsReceberPublicidade = p.Publicidade,
        };

        bool CpfEmUso(string cpf, int exceto) => Digitos(cpf).Length > 0 && D.Pessoas.Any(p => p.Ativo && p.Id != exceto && Digitos(p.Cpf) == Digitos(cpf));
        bool EmailEmUso(string email, int exceto) => D.Pessoas.Any(p => p.Ativo && p.Id != exceto && Igual(p.Email, email));

        /// <summary>Log in: -1 unknown or inactive e-mail, 0 wrong password, else the person.</summary>
        object Logar(Requisicao r)
        {
            var email = (r.Str("email") ?? "").Trim();
            var p = D.Pessoas.Find(x => x.Ativo && Igual(x.Email, email));
            if (p == null || !Empresa(r.Int("idEmpresa"))) return new { Id = -1 };
            return p.Senha == r.Str("senha") ? PessoaJson(p) : new { Id = 0 };
        }

        /// <summary>Registration: the new id, -1 CPF already registered, -2 e-mail already registered, 0 missing data.</summary>
        object CadastrarPessoaFisica(Requisicao r)
        {
            string nome = r.Str("nome")?.Trim(), email = r.Str("email")?.Trim(), senha = r.Str("senha"), cpf = Digitos(r.Str("cpf"));
            if (string.IsNullOrEmpty(nome) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(senha) || cpf.Length == 0) return 0;
            if (CpfEmUso(cpf, 0)) return -1;
            if (EmailEmUso(email, 0)) return -2;
            var p = new Pessoa
            {
                Id = NovoId(D.Pessoas.Select(x => x.Id), 101), Nome = nome, Email = email, Senha = senha, Cpf = cpf, Nascimento = r.Str("data_nascimento"),
                TelFixo = r.Str("tel_fixo"), TelCelular = r.Str("tel_celular"), Publicidade = r.Bool("is_receber_publicidade"),
                Clube = r.Bool("is_participar_clube") && D.Empresa.Clube?.Ativo == true,
            };
            D.Pessoas.Add(p);
            return p.Id;
        }

        /// <summary>Update, answered as the app's StatusEdicao: the id when saved, -1 nothing changed, -2 invalid fields or
        /// e-mail of someone else, -3 CPF of someone else, -4 no such person.</summary>
        object Atualizar(Requisicao r)
        {
            var p = Pessoa(r.Int("id"));
            if (p == null) return -4;
            string nome = r.Str("nome")?.Trim(), email = r.Str("email")?.Trim(), senha = r.Str("senha"), cpf = Digitos(r.Str("cpf"));
            if (string.IsNullOrEmpty(nome) || string.IsNullOrEmpty(email)) return -2;
            if (cpf.Length > 0 && CpfEmUso(cpf, p.Id)) return -3;
            if (EmailEmUso(email, p.Id)) return -2;
            var novo = new Pessoa
            {
                Nome = nome, Email = email, Senha = string.IsNullOrEmpty(senha) ? p.Senha : senha, Cpf = cpf.Length > 0 ? cpf : p.Cpf,
                Nascimento = r.Str("data_nascimento"), TelFixo = r.Str("tel_fixo"), TelCelular = r.Str("tel_celular"), Publicidade = r.Bool("is_receber_publicidade"),
                Clube = r.Bool("is_participar_clube") && D.Empresa.Clube?.Ativo == true,
            };
            if ((novo.Nome, novo.Email, novo.Senha, novo.Cpf, novo.Nascimento, novo.TelFixo, novo.TelCelular, novo.Publicidade, novo.Clube)
                == (p.Nome, p.Email, p.Senha, p.Cpf, p.Nascimento, p.TelFixo, p.TelCelular, p.Publicidade, p.Clube)) return -1;
            (p.Nome, p.Email, p.Senha, p.Cpf, p.Nascimento, p.TelFixo, p.TelCelular, p.Publicidade, p.Clube) =
                (novo.Nome, novo.Email, novo.Senha, novo.Cpf, novo.Nascimento, novo.TelFixo, novo.TelCelular, novo.Publicidade, novo.Clube);
            return p.Id;
        }

        /// <summary>Joining the club: the person's id when joined, 0 when the club is off or the person unknown.</summary>
        object ClienteParticiparClube(Requisicao r)
        {
            var p = Pessoa(r.Int("id"));
            if (p == null || !Empresa(r.Int("id_empresa")) || D.Empresa.Clube?.Ativo != true || !r.Bool("is_participar_clube")) return 0;
            p.Clube = true;
            return p.Id;
        }

        object Remover(Requisicao r)
        {
            var p = Pessoa(r.CorpoInt());
            if (p == null) return false;
            p.Ativo = false;
            p.Dispositivo = null;
            return true;
        }

        object SetMensagemNotificacaoLida(Requisicao r)
        {
            var p = Pessoa(r.QInt("codCliente"));
            var n = p == null ? null : Notificacoes(p).FirstOrDefault(x => x.Id == r.QInt("codNotificacao"));
            if (n == null) return false;
            if (p.Lidas.Add(n.Id)) p.DataLeitura[n.Id] = DateTime.Now;
            return true;
        }

        object GetTodasNotificacoesPush(Requisicao r) => Pessoa(r.Int("codCliente")) is not { } p ? null : Notificacoes(p).Select(n => new
        {
            n.Id, CodNotificacao = n.Id, IsLida = p.Lidas.Contains(n.Id), DataLeitura = p.DataLeitura.TryGetValue(n.Id, out var d) ? d : (DateTime?)null,
            n.Assunto, n.Mensagem, DataCriacao = n.Data,
        }).ToList();

        #endregion

        #region Enderecos.svc

        IEnumerable<Endereco> Enderecos(int pessoa) => Pessoa(pessoa) == null ? Enumerable.Empty<Endereco>() : D.Enderecos.Where(e => e.Pessoa == pessoa);

        /// <summary>CEP lookup in the address table (8 digits).</summary>
        object GetEndereco(Requisicao r) => LogradouroDoCep(r.Q("cep")) is not { } l ? null : new
        {
            Id = 0, Cep = CepFormatado(l.Cep), l.Logradouro, Numero = "", l.Complemento, l.Bairro, Localidade = l.Cidade, l.Uf,
        };

        object NovoEndereco(Requisicao r)
        {
            var p = Pessoa(r.Int("pessoa_id"));
            string logradouro = r.Str("logradouro")?.Trim(), numero = r.Str("numero")?.Trim(), cidade = r.Str("cidade")?.Trim(), uf = r.Str("estado")?.Trim();
            if (p == null || string.IsNullOrEmpty(logradouro) || string.IsNullOrEmpty(numero) || string.IsNullOrEmpty(cidade) || Digitos(r.Str("cep")).Length != 8) return 0;
            var e = new Endereco
            {
                Id = NovoId(D.Enderecos.Select(x => x.Id), 1), Pessoa = p.Id, Cep = Digitos(r.Str("cep")), Logradouro = logradouro, Numero = numero,
                Bairro = r.Str("bairro")?.Trim() ?? "", Complemento = r.Str("complemento")?.Trim() ?? "", Observacao = r.Str("observacao"), Cidade = cidade, Uf = uf,
            };
            D.Enderecos.Add(e);
            if (r.Bool("is_principal") || !Enderecos(p.Id).Any(x => x.Principal)) Principal(e);
            return e.Id;
        }

        void Principal(Endereco e)
        {
            foreach (var x in D.Enderecos.Where(x => x.Pessoa == e.Pessoa)) x.Principal = x == e;
        }

        /// <summary>In range when the store does not limit distance, or the CEP is in the table within the maximum distance.</summary>
        object IsValidaDistanciaEntregaEndereco(Requisicao r) =>
            !D.Empresa.LimitaDistancia || LogradouroDoCep(r.Str("Cep")) is { } l && l.Km <= D.Empresa.DistanciaMaximaKm;

        object RemoverEndereco(Requisicao r)
        {
            var e = D.Enderecos.Find(x => x.Id == r.CorpoInt());
            if (e == null) return false;
            D.Enderecos.Remove(e);
            if (e.Principal && D.Enderecos.FirstOrDefault(x => x.Pessoa == e.Pessoa) is { } outro) Principal(outro);
            return true;
        }

        object SetPrincipal(Requisicao r)
        {
            var e = D.Enderecos.Find(x => x.Id == r.CorpoInt());
            if (e == null) return false;
            Principal(e);
            return true;
        }

        #endregion

        #region Favoritos.svc and recipes

        object AdicionarFavorito(Requisicao r)
        {
            var p = Pessoa(r.Int("id_usuario"));
            var produto = ProdutoEmpresa(r.Long("id_produto_empresa"));
            if (p == null || produto == null) return false;
            if (!p.Favoritos.Contains(produto.Id)) p.Favoritos.Add(produto.Id);
            return true;
        }

        object Receitas(IEnumerable<Receita> receitas, int index, int quantidade) => receitas.Skip(Math.Max(0, index)).Take(quantidade > 0 ? quantidade : 25)
            .Select(x => new { x.Id, NomeReceita = x.Nome, UrlFoto = Imagem("receitas", x.Id), IsFavorito = false }).ToList();

        #endregion
    }
}
