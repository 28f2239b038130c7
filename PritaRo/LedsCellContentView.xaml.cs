/*
 * Handles a tap in this view by pushing a sub-steps page for the tapped box's group onto the
 * current troubleshooting page's navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class LedsCellContentView : ContentView
    {
        public LedsCellContentView()
        {
            InitializeComponent();
        }

        public async void ExecuteTap(object sender, EventArgs args)
        {
            // Taps do nothing while no current page is set.
            if (MainTroubleshootingPage.currentPage != null)
            {
                if (MainTroubleshootingPage.currentPage.CheckIfAlreadyTapped())
                {
                    return;
                }

                // The sender must be a CustomBoxView, or the cast throws.
                await MainTroubleshootingPage.currentPage.Navigation.PushAsync(new TroubleshootingSubStepsPage(((CustomBoxView)sender).AssociatedGroup));
            }
        }
    }
}
