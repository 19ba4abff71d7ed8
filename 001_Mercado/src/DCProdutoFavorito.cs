/*
 * Data contract that links a user to a favourite product by its 64-bit company-product id.
 */
using System;
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCProdutoFavorito
    {
        [DataMember(Name = "id_usuario")]
        public int IdUsuario { get; set; }

        [DataMember(Name = "id_produto_empresa")]
        public Int64 IdProdutoEmpresa { get; set; }
    }
}
