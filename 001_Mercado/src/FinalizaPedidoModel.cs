/*
 * Holds the checkout choices gathered across steps: delivery or store pickup with an address and
 * time slot, a payment method with the CPF-on-receipt flag, and a note. Pickup, address, slot and
 * payment can only change through the Set methods. A new instance starts as delivery with no CPF
 * on the receipt.
 */
namespace Mercado
{
    class FinalizaPedidoModel
    {
        public bool isRetiraLoja { get; private set; }
        public EntidadeEndereco endereco { get; private set; }
        public EntidadeHorarioEntrega horarioEntrega { get; private set; }
        public EntidadeFormaPagamento tipoPagamento { get; private set; }
        public bool isCpfNota { get; set; }
        public string observacao { get; set; }

        public FinalizaPedidoModel()
        {
            isRetiraLoja = false;
            isCpfNota = false;
        }

        public void SetEnderecoHorario(bool isRetiraLoja, EntidadeEndereco endereco, EntidadeHorarioEntrega horarioEntrega)
        {
            this.isRetiraLoja = isRetiraLoja;
            this.endereco = endereco;
            this.horarioEntrega = horarioEntrega;
        }

        public void SetFormaPagamento(EntidadeFormaPagamento tipoPagamento, bool isCpfNota)
        {
            this.tipoPagamento = tipoPagamento;
            this.isCpfNota = isCpfNota;
        }

        public void SetObservacao(string obs)
        {
            observacao = obs.Trim();
        }
    }
}
