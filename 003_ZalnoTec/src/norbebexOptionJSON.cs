/*
 * Selection settings: which field to return, spatial validation with an integer tolerance, a
 * record limit and a label.
 */
namespace ZalnoTec
{
    public class norbebexOptionJSON
    {
        public string return_field { get; set; }
        public string spatial_validation { get; set; }
        public int spatial_validation_tolerance { get; set; }
        public int max_records { get; set; }
        public string label { get; set; }
    }
}
