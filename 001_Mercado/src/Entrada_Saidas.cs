/*
 * Groups the app's enums for tabs, order states, registration and edit outcomes, voucher checks,
 * discount kinds and navigation targets; most of them pin numeric values explicitly.
 */
namespace Mercado
{
    public enum PageAba
    {
        Main,
        Second,
        Tereceira,
        None
    }

    public enum StatusPedido
    {
        /// <summary>
        /// Pendente and EmTransito share the value 0, so a stored or received 0 maps to both names
        /// and cannot tell them apart; None (-2) sits below Cancelado.
        /// </summary>
        None = -2, Cancelado = -1, Pendente = 0, EmTransito = 0, Recebido = 1, Entregar_Retirar = 2, Concluido = 3
    }

    public enum StatusAba
    {
        primeira, penultima, FIM, outras
    }

    /// <summary>
    /// Every refusal is zero or negative; this enum has no positive success member.
    /// </summary>
    public enum StatusCadastro
    {
        negado_existente = -1,
        negado_validacao_campos = -2,
        negado_validacao_cpf = -3,
        negado_ligar_empresa = -4,
        negado_erro = 0
    }

    public enum StatusEdicao
    {
        /// <summary>
        /// A -1 result means the edit made no changes, not that it failed.
        /// </summary>
        ok_sem_alteracoes = -1,
        negado_validacao_campos = -2,
        negado_validacao_cpf = -3,
        negado_usuario_inexistente = -4,
        negado_erro = 0,
    }

    /// <summary>
    /// Unlike the registration enums, these outcomes start at 1 and grow upward, with success as 1.
    /// </summary>
    public enum StatusCadastroEndereco
    {
        ok = 1,
        negado_validacoes = 2,
        negado_erro = 3
    }

    /// <summary>
    /// Zero means the voucher was not found and -1 an error, so only 1 means it can be applied.
    /// </summary>
    public enum StatusVoucher
    {
        erro = -1,
        inexistente = 0,
        ok = 1,
        vencido = 2,
        valorMinimoRequerido = 3,
        utilizado = 4,
        cidadeNaoPermite  = 5,
        tipoServicoNaoPermitido =6
    }

    public enum NomeAba
    {
        usuario,
        horarios,
        pagamento,
        resumo
    }

    /// <summary>
    /// Numbered from 1, so a default 0 matches no discount type.
    /// </summary>
    public enum TipoDesconto
    {
        Percentual         = 1,
        Valor              = 2,
        PercentualProduto  = 3,
        TaxaEntregaGratis  = 4
    }    

    public enum StatusCadastroPessoa
    {
        CPF_Cadastrado =-1,
        Email_Cadastrado = -2,
        Erro = 3
    }

    /// <summary>
    /// Values run from 0 to 16 without gaps, naming the screen or listing an event opens.
    /// </summary>
    public enum MetodoEvento
    {
        Departamento = 0,
        Grupo = 1,
        Pesquisar = 2,
        TodasOfertas = 3,
        TodasOfertasDepartamento = 4,
        TodasOfertasExclusivas = 5,
        TodasOfertasExclusivasDepartamento = 6,
        TodasOfertasClube = 7,
        TodasOfertasClubeDepartamento = 8,
        TodasOfertasAtacado = 9,
        TodasOfertasAtacadoDepartamento = 10,
        Produto = 11,
        Cadastro = 12,
        MeusFavoritos = 13,
        MeusEndereco = 14,
        MeusPedidos = 15,
        OutraUrl = 16
    }
}
