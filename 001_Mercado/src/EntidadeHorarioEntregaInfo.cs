/*
 * Weekday name paired with a list of title lines for that day.
 */
using System;
using System.Collections.Generic;

namespace Mercado
{
    public class EntidadeHorarioEntregaInfo
    {
        public String DiaSemana { get; set; }
        public List<string> Titulo { get; set; }
    }
}
