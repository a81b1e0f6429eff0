using Xamarin.Forms;

namespace ZalnoTec
{
    /// <summary>
    /// Scroll view drawn by the Android CustomScrollViewRenderer.
    /// </summary>
    public class CustomScrollView : ScrollView
    {
    }
}
