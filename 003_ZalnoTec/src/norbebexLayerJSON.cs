/*
 * Nested data shapes for a layer. A layer holds visibility, a where clause and a spatial filter as
 * strings, plus symbology. The symbology holds an option and a renderer, which names a field and a
 * colour and maps lists of values to colours.
 */
using System.Collections.Generic;

namespace ZalnoTec
{
    public class norbebexLayerJSON
    {
        public string visible { get; set; }
        public string where_clause { get; set; }
        public string spatial_filter { get; set; }
        public simbologyJson symbology { get; set; }
    }

    public class simbologyJson
    {
        public string symbology_option { get; set; }
        public rendererJson renderer { get; set; }
    }
    public class rendererJson
    {
        public string field { get; set; }
        public string color { get; set; }
        public List<renderValuesJson> render_values { get; set; }
    }

    public class renderValuesJson
    {
        public List<string> values { get; set; }
        public string color { get; set; }
    }
}
