/*
 * Builds a plain ContentPage that shows a spinning activity indicator above a light-blue "wait"
 * label, centered on a white background. It has no logic of its own and does not use the shared
 * PagePadrao layout.
 */
using ZalnoTec.Class;
using ZalnoTec.Custom;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;

namespace ZalnoTec.Pages
{
    public class LoadingPage : ContentPage
    {
        #region Methods 
        public LoadingPage()
        {
           
            BackgroundColor = Color.White;

            // BackgroundColor is copied from the page, which is set to white just above. This only
            // works because that assignment comes first. The 0.6 opacity applies to the whole
            // layout, including the indicator and the label.
            var mainLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = BackgroundColor,
                Opacity = .6,
                Children =
                {
                    new StackLayout()
                    {
                        // CenterAndExpand centers the inner stack within the full-page outer
                        // stack.
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children = 
                        {
                            new ActivityIndicator()
                            {
                                // IsRunning starts as true and nothing on the page stops it. The
                                // spinner runs until the page is replaced.
                                HorizontalOptions = LayoutOptions.Center,
                                IsRunning = true,
                                Color = Color.LightBlue
                            },
                            new Label()
                            {
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.LightBlue,
                                Text = Resx.AppResources.wait
                            },
                        }
                    }
                }
            };
            Content = mainLayout;
        }
        #endregion
    }
}
