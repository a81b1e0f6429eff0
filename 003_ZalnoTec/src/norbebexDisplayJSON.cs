/*
 * Holds a title and info text pair, used as the display member of norbebexJSON.
 */
namespace ZalnoTec
{
    public class norbebexDisplayJSON
    {
        public string title { get; set; }
        public string info { get; set; }
    }
}
