/*
 * A SQLite row that ties one stored image path to its measurement, plot, region and project codes.
 * Id auto-increments, so a new record with Id 0 is inserted by ZalnoTecDatabase.Save.
 */
namespace ZalnoTec.Model
{
    public class SPP_IMAGEM : DratevikModel
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }
        public string NRO_PARCELA { get; set; }
        public int CD_OBJETIVO_MEDICAO { get; set; }
        public int CD_MEDICAO { get; set; }
        public string ID_REGIAO { get; set; }
        public string CD_TALHAO { get; set; }
        public int CD_PARCELA { get; set; }
        public string ID_PROJETO { get; set; }
        public int CD_MEDICAO_PLANTIO { get; set; }
        /// <summary>
        /// DeleteDatabasePictures finds the picture folder by cutting off the text after the last
        /// '/' in this path.
        /// </summary>
        public string IMAGEM { get; set; }
        public string ENVIADO { get; set; }
        public int CD_UNIDADE_GESTAO { get; set; }
        public int? CD_GRUPO { get; set; }
        public string DATA_HORA { get; set; }
    }
}
