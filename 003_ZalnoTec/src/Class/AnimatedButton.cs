/*
 * Button with a fixed white, medium-size, centred look that awaits App.util.aniPopup, passing
 * itself as the sender, on every click.
 */
using System;
using Xamarin.Forms;
namespace ZalnoTec.Class
{
    public class AnimatedButton : Button
    {
        public AnimatedButton()
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button));
            TextColor = Color.White;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            Clicked += async (sender, e) => {
                await App.util.aniPopup(sender);
            };

        }
    }
}
