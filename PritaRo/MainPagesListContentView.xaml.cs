/*
 * Code-behind for a menu row view: it shrinks the detail label's font to 70%, rounded, bolds it,
 * and on Apple devices fits the icon.
 */
using System;
using Xamarin.Forms;

namespace PritaRo
{
    public partial class MainPagesListContentView : ContentView
    {
        public MainPagesListContentView()
        {
            InitializeComponent();
            DetailLabel.FontSize = Math.Round(DetailLabel.FontSize * 0.7);
            DetailLabel.FontAttributes = FontAttributes.Bold;

            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                ImageIcon.Aspect = Aspect.AspectFit;
            }
        }
    }
}
