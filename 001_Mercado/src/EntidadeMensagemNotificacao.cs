/*
 * Notification record with a read state, plus two computed captions built from the creation and
 * read dates.
 */
using System;

namespace Mercado
{
    public class EntidadeMensagemNotificacao
    {
        public int Id { get; set; }
        public int CodNotificacao { get; set; }
        public bool IsLida { get; set; }
        public DateTime? DataLeitura { get; set; }
        public string Assunto { get; set; }
        public string Mensagem { get; set; }
        public DateTime DataCriacao { get; set; }

        public string DataNotificacao
        {
            get
            {
                // The date uses the current culture's short date format.
                return $"Criada {DataCriacao.ToShortDateString()}";
            }
        }

        public string DataNotificacaoLida
        {
            get
            {

                // Both conditions must hold; a notification marked read but without DataLeitura
                // gets an empty caption, as does an unread one.
                if (IsLida) {
                    if (DataLeitura.HasValue)
                    {
                        return $"Lida {DataLeitura.Value.ToShortDateString()}";
                    }
                }

                return string.Empty;
            }
        }
    }
}
