/*
 * Chosen delivery slot: its date, a scheduling code, start and end times as strings, and display
 * text.
 */
using System;

namespace Mercado
{
    public class EntidadeHorarioEntrega
    {
        public DateTime DataSelecionada { get; set; }
        public int CodHorarioAgendamento { get; set; }
        public String FaixaHoraInicial { get; set; }
        public String FaixaHoraFinal { get; set; }
        public int DiaSelecinado { get; set; }
        public String TextoHorario { get; set; }
    }

}
