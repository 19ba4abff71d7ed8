namespace Mercado
{
    class Constantes
    {
        /// <summary>
        /// Tipo do banner (GRUPO lista os produtos do banner; 0 é um evento) e marcas de seção de ofertas em
        /// ProdutoGridControl.CodGrupov0, iguais aos códigos de oferta das seções (AppData.ValidaIsOfertasGrupo).
        /// </summary>
        public enum TipoGrupo
        {
            GRUPO = 1,
            OFERTAS = 0,
            OFERTAS_EXCLUSIVAS = -1,
            OFERTAS_CLUBE = -2,
            OFERTAS_ATACADO = -3
        }

        /// <summary>
        /// Código da seção de ofertas de um departamento (codOfertaSecao), como EntidadeSecaoProdutos.CodOfertaSecao.
        /// </summary>
        public enum TipoOfertasSecaoDepartamento
        {
            OFERTAS = 0,
            EXCLUSIVAS = -1,
            CLUBE = -2,
            ATACADO = -3
        }
    }
}
