/*
 * A result holding a success flag, a message and integer return values.
 */
using System.Collections.Generic;

namespace ZalnoTec
{
    public class norbebexResultJSON
    {
        public string message { get; set; }
        public IList<int> return_obj { get; set; }
        public bool success { get; set; }
    }
}
