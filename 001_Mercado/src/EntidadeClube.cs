/*
 * Club model with a numeric code, a name, a boolean Status, a promotional phrase and terms-of-use
 * text.
 */
namespace Mercado
{
    public class EntidadeClube
    {
        public int CodigoClube { get; set; }

        public string Nome { get; set; }

        public bool Status { get; set; }

        public string FrasePromocional { get; set; }

        public string TermosDeUso { get; set; }
    }
}
