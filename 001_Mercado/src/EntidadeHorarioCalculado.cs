/*
 * Keeps a date and a time as text and parses them on demand into DateTime and TimeSpan.
 */
using System;

namespace Mercado
{
    public class EntidadeHorarioCalculado
    {
        public String Data { get; set; }
        public String Hora { get; set; }
        /// <summary>
        /// Reads the first two colon-separated parts as hours and minutes; seconds are always zero.
        /// </summary>
        public TimeSpan GetHora()
        {
            string[] fracao = Hora.Split(':');
            return new TimeSpan(int.Parse(fracao[0]), int.Parse(fracao[1]),0);
        }
        /// <summary>
        /// Parts are in day/month/year order, so they are reversed for the DateTime constructor.
        /// </summary>
        public DateTime GetData()
        {
            string[] fracao = Data.Split('/');
            return new DateTime(int.Parse(fracao[2]), int.Parse(fracao[1]), int.Parse(fracao[0]));
        }
    }
}
