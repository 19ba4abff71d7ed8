/*
 * Banner model with an id, an image URL, a target URL, an Int16 type and the click event to run.
 */
using System;

namespace Mercado
{
    public class EntidadeBanner
    {
        public int Id { get; set; }

        public string UrlImagem { get; set; }

        public string Url { get; set; }

        public Int16 Tipo { get; set; }

        public EntidadeEventoBannerClick Evento { get; set; }
    }
}
