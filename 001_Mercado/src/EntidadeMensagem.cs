/*
 * One display message line with a bold flag and an integer font size.
 */
namespace Mercado
{
    public class EntidadeMensagem
    {
        public string Mensagem { get; set; }
        public bool IsNegrito { get; set; }
        public int TamanhoFonte { get; set; }
    }
}
