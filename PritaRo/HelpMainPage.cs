/*
 * Help page on MainHelpPage, padded at the top by 25 units on iOS and 5 elsewhere.
 */
using Xamarin.Forms;
using Plugin.Messaging;

namespace PritaRo
{
    public class HelpMainPage : MainHelpPage
    {
        public HelpMainPage(double screenSize, double screenWidth) : base(screenSize, screenWidth)
        {
            Padding = new Thickness (0, Device.RuntimePlatform == Device.iOS ? 25 : 5, 0, 0);
        }
    }
}
