/*
 * Address model in the app's own shape: id, postal code, street, number, complement,
 * neighbourhood, locality and state code, with every field except Id held as a string.
 */
namespace Mercado
{
	public class EntidadeEnderecoApp
	{
        public int Id { get; set; }

        public string Cep { get; set; }

        public string Logradouro { get; set; }

        public string Numero { get; set; }

        public string Complemento { get; set; }

       public string Bairro { get; set; }

        public string Localidade { get; set; }

        public string Uf { get; set; }
    }
}
