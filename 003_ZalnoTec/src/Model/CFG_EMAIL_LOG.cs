/*
 * Data record linking a user code to an e-mail address, plus INV and QLD strings.
 */
using ZalnoTec;

namespace ZalnoTec.Model
{
    public class CFG_EMAIL_LOG : DratevikModel
    {
        public int CD_USUARIO { get; set; }
        public string DCR_EMAIL { get; set; }
        public string INV { get; set; }
        public string QLD { get; set; }
    }
}
