/*
 * Request data contract for delivery time slots: company, branch, customer and address codes, the
 * selected date, and an integer dif_fuso value.
 */
using System;
using System.Runtime.Serialization;

namespace Mercado
{
    [DataContract]
    public class DCHorariosEntrega
    {
        [DataMember(Name = "id_empresa")]
        public int IdEmpresa { get; set; }

        /// <summary>
        /// A DateTime, so its Kind and the serializer's date format decide what the receiving side
        /// reads.
        /// </summary>
        [DataMember(Name = "data_selecionada")]
        public DateTime DataSelecionada { get; set; }

        [DataMember(Name = "cod_filial")]
        public int CodFilial { get; set; }

        [DataMember(Name = "cod_cliente")]
        public int CodCliente { get; set; }

        [DataMember(Name = "cod_endereco")]
        public int CodEndereco { get; set; }

        [DataMember(Name = "dif_fuso")]
        public int DifFuso { get; set; }
    }
}
