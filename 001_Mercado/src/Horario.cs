/*
 * Time slot with start and end times, a day and text fields.
 */
using System;

namespace Mercado
{
    public class Horario
    {
        public int id { get; set; }
        public DateTime HoraInicio { get; set; }
        public DateTime HoraTermino { get; set; }
        public string Texto { get; set; }
        public string Dia { get; set; }
        public string Texto2
        {
            get
            {
                // Both DateTimes use the current culture's default format, which includes the
                // date.
                return String.Format("Das {0} ás {1}", this.HoraInicio, this.HoraTermino);
            }
        }
    }
}
