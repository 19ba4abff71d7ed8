/*
 * Person record with contact details, birth date as text and two opt-in flags; the class is
 * internal, so only its own assembly can use it.
 */
namespace Mercado
{
    class EntidadePessoa
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Senha { get; set; }
        public string CPF { get; set; }


        public string DataNascimento { get; set; }
        public string TelFixo { get; set; }

        public string TelCelular { get; set; }
        public bool IsParticiparClube { get; set; }
        public bool IsReceberPublicidade { get; set; }
    }
}
