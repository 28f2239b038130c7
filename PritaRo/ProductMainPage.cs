/*
 * Product page on MainProductPage that passes the screen sizes through and pads the top by 25
 * units on iOS and 5 elsewhere.
 */
using System.Net.Http;

using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator.Abstractions;
using Plugin.Messaging;

namespace PritaRo
{
    public class ProductMainPage : MainProductPage
    {
        public ProductMainPage(double screenSize, double screenWidth) : base(screenSize, screenWidth)
		{
            Padding = new Thickness (0, Device.RuntimePlatform == Device.iOS ? 25 : 5, 0, 0);
		}
    }
}
