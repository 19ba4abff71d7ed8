/*
 * Holds payment method data plus two helpers for money amounts typed as text.
 */
namespace Mercado
{
    class FormaPagamento
    {
        public int id { get; set; }
        public string nome { get; set; }
        public int tipo { get; set; }
        public decimal troco { get; set; }
        public string url_bandeira { get; set; }

        /// <summary>
        /// Also removes R and $, so "R$ 10,50" gives "10,50". Any other letter R in the text is
        /// removed as well.
        /// </summary>
        public static string RemoveMask(string value)
        {
            string[] mascaras = new string[] { "(", ")", " ", "-", "R", "$" };

            if (value.Length > 0)
            {
                for (int i = 0; i < mascaras.Length; i++)
                {
                    value = value.Replace(mascaras[i], "");
                }
            }

            return value;
        }

        /// <summary>
        /// Cuts the decimals after the first comma to two places, so "10,567" gives "10,56". When
        /// it cuts, any text after a second comma is dropped.
        /// </summary>
        public static string ManagerVirgula(string value)
        {
            if (value.Contains(",")){
                var valor = value.Split(',');
                if (valor[1].Length > 2)
                {
                    value = valor[0]+ ","+ valor[1].Remove(2);
                }
            }
            return value;
        }
    }
}
