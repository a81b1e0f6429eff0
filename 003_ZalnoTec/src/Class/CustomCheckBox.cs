/*
 * Tappable checkbox view that shows an image switching between unchecked.png and checked.png. A
 * tap anywhere on the view flips the private _check flag, updates the image and the label text,
 * plays a short shrink-and-restore animation and then raises Click. Checked exposes the flag
 * read-only.
 */
using System;
using Xamarin.Forms;
namespace ZalnoTec.Class
{
    public class CustomCheckbox : ContentView
    {
        public event EventHandler Click;
        Label _textLabel;
        StackLayout _layout;
        Image _img;
        bool _check;

        /// <summary>
        /// Has no setter, so only a tap changes the state, and it starts false.
        /// </summary>
        public bool Checked => _check;

        public CustomCheckbox()
        {

            _layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                WidthRequest = 30,
                HeightRequest = 30,
            };

            //create an image to toggle, initially unchecked
            _img = new Image
            {
                Source = "unchecked.png",
                WidthRequest = 30,
                HeightRequest = 30,
            };

            _textLabel = new Label
            {
                Text = " ",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            };

            _check = false;
            _layout.Children.Add(_img);
            GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async _ =>
                {

                    _check = !_check;//toggle the check bool
                    _textLabel.Text = _check ? "X" : " ";
                    _img.Source = _check ? "checked.png" : "unchecked.png";

                    //animate the click by scaling in and out
                    await this.ScaleTo(0.8, 50, Easing.CubicOut);
                    await this.ScaleTo(1, 50, Easing.CubicIn);

                    //Fire the click event for the control

                    if (Click != null)
                    {
                        // Runs only after both 50 ms scale steps finish, so handlers read the
                        // already-flipped Checked about 100 ms after the tap. The event args are
                        // null.
                        Click?.Invoke(this, null);
                    }
                })
            });

            this.Content = _layout;
        }
    }
}
