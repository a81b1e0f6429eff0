/*
 * Switch that holds TextOn and TextOff as plain, non-bindable string properties and exposes
 * IsToggled again under the name OnOff.
 */
using Xamarin.Forms;
namespace ZalnoTec.Class
{
    public class CustomSwitch : Switch
    {
        private string TextOnProperty;
        private string TextOffProperty;
        public string TextOn { get { return TextOnProperty; } set { TextOnProperty = value; } }
        public string TextOff { get { return TextOffProperty; } set { TextOffProperty = value; } }
        public bool OnOff { get => this.IsToggled; set => this.IsToggled = value; }
        public CustomSwitch()
        { 
        }
    }
}
