/*
 * A plain data record for one image entry. It holds integer and string identifiers, the image
 * itself as a string and a date-time string, with no behaviour.
 */
using System;

namespace ZalnoTec
{
    public class ImagemXML
    {
        public Int32 Id { get; set; }
        public string NRO_PARCELA_IMG { get; set; }
        public int CD_OBJETIVO_MEDICAO_IMG { get; set; }
        public int CD_UNIDADE_GESTAO { get; set; }
        public string ID_REGIAO_IMG { get; set; }
        public string CD_TALHAO_IMG { get; set; }
        public string ID_PROJETO_IMG { get; set; }
        public int CD_MEDICAO_IMG { get; set; }
        public int CD_PARCELA_IMG { get; set; }
        public int CD_MEDICAO_PLANTIO_IMG { get; set; }
        public string IMAGEM { get; set; }
        /// <summary>
        /// Nullable, unlike the other int fields, so an entry can have no group.
        /// </summary>
        public int? CD_GRUPO { get; set; }
        public string DATA_HORA { get; set; }
    }
}
