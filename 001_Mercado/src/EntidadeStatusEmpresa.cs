/*
 * Status flag with a title and a message to show alongside it.
 */
namespace Mercado
{
    public class EntidadeStatusEmpresa
    {
        public bool Status { get; set; }
        public string Titulo { get; set; }
        public string Mensagem { get; set; }
    }
}
