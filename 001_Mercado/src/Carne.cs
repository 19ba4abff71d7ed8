namespace Mercado
{
    /// <summary>
    /// Uma carne marcada na lista do churrasco e a quantidade que lhe cabe.
    /// </summary>
    public class Carne
    {
        public string Nome { get; set; }
        public double Quantidade { get; set; }
    }
}
