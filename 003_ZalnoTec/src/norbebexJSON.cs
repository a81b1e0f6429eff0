/*
 * A message object that carries request and response fields together: credentials, action, display
 * text, tools, layers and selection options, plus a success flag, a message and returned objects.
 * Each new instance takes client_key and application_key from Constantes at construction, so later
 * changes there do not reach existing instances.
 */
namespace ZalnoTec
{
    public class norbebexJSON
    {
        public norbebexJSON()
        {
            client_key = Constantes.client_key;
            application_key = Constantes.application_key;
        }

        public bool success { get; set; }
        public string message { get; set; }
        public object[] return_obj { get; set; }
        public string application_id { get; set; }
        public string application_key { get; set; }
        public string client_key { get; set; }
        public int user_id { get; set; }
        public string environment { get; set; }
        public string login { get; set; }
        public string password { get; set; }
        public norbebexDisplayJSON display { get; set; }
        public string action { get; set; }
        public string[] tools { get; set; }
        public norbebexLayerJSON primary_layer { get; set; }
        public norbebexLayerJSON additional_layer { get; set; }
        public norbebexOptionJSON select_option { get; set; }
    }
}
