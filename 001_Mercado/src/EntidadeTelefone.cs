/*
 * Pair of phone numbers, landline and mobile, as strings.
 */
namespace Mercado
{
    public class EntidadeTelefone
    {
        public string FixoTelefone { get; set; }
        public string CelularTelefone { get; set; }

    }
}
