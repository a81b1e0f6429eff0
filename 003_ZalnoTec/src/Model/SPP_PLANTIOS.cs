/*
 * Maps a planting row and derives display text from it: a region, project and CD_TALHAO line, the
 * age in years, and a date, area and material summary. LAST_CD_PLANTIO gives the next code as the
 * highest stored CD_PLANTIO plus one.
 */
using System;
using SQLite;
using System.Linq;

namespace ZalnoTec.Model
{
    public class SPP_PLANTIOS : DratevikModel
    {
        public int CD_PLANTIO { get; set; }
        public int CD_USO_SOLO { get; set; }
        public int CD_TIPO_PLANTIO { get; set; }
        public string ID_REGIAO { get; set; }
        public string ID_PROJETO { get; set; }
        public string CD_TALHAO { get; set; }
        public string DCR_LOCALIDADE { get; set; }
        public int NUM_CICLO { get; set; }
        public int NUM_ROTACAO { get; set; }
        public decimal VLR_AREA { get; set; }
        public string DATA_PLANTIO { get; set; }
        public string ESPACAMENTO { get; set; }
        public string MAT_GEN { get; set; }
        public string REGIME { get; set; }
        public string ESPECIE { get; set; }
        public string EST_REG { get; set; }

        /// <summary>
        /// Takes the rows returned by App.Database.Get and orders them in memory. A highest code of
        /// 15 gives 16, and no rows give 1.
        /// </summary>
        public int LAST_CD_PLANTIO()
        {
            SPP_PLANTIOS model = App.Database.Get<SPP_PLANTIOS>()
                                    .OrderByDescending(x => x.CD_PLANTIO)
                                    .FirstOrDefault();
            if (model != null)
            {
                return model.CD_PLANTIO + 1;
            }
            else
            {
                return 1;
            }
        }


        /// <summary>
        /// Joins the three fields with hyphens, so "R1", "P2" and "T3" give "R1-P2-T3".
        /// </summary>
        [Ignore]
        public string LINHATALHAO
        {
            get
            {
                return ID_REGIAO + "-" + ID_PROJETO + "-" + CD_TALHAO;
            }
        }

        /// <summary>
        /// Divides the days since DATA_PLANTIO by 365 and shows two decimals, so 730 days give
        /// "2.00". The date is parsed in the current culture, and leap days are not adjusted for.
        /// </summary>
        [Ignore]
        public string idade
        {
            get
            {

                DateTime dataFinal = System.Convert.ToDateTime( DATA_PLANTIO);
                var iAge = (DateTime.Now - dataFinal);
                var age = iAge.TotalDays / 365;
                return age.ToString("0.00");
            }
        }

        /// <summary>
        /// Reformats DATA_PLANTIO as dd/MM/yyyy, so the stored text must parse as a date in the
        /// current culture.
        /// </summary>
        [Ignore]
        public string DCR_TALHAO2
        {
            get
            {
                return  "Dt Plantio:" + System.Convert.ToDateTime( DATA_PLANTIO).ToString("dd/MM/yyyy") +
                    " - Área: " + VLR_AREA.ToString() +
                    " - Mat Genético: " + MAT_GEN;
            }
        }
    }
}
