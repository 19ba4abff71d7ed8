/*
 * Minimal product reference: a 64-bit id and its description.
 */
using System;

namespace Mercado
{
    public class EntidadeProdutoResumido
    {
        public long IdProdutoEmpresa { get; set; }
        public String DescricaoProduto { get; set; }
    }
}
