/*
 * Service-hours record pairing a title with a short-typed VariacaoMensal value.
 */
using System;

namespace Mercado
{
    public class EntidadeHorarioAtendimento
    {
        public String Titulo { get; set; }
        public short VariacaoMensal { get; set; }
    }

}
