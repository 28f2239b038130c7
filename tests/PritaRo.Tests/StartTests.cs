/*
 * Checks start-up behaviour across restarts. The EULA gate keeps its page on Decline and leads
 * home on Accept, with the partner portal account page as the flyout. The product test clears the
 * remembered product, picks a recorder family and model through the selector pages with Pick, and
 * checks the home label, the menu, and the choice after a restart.
 */
using System.Linq;
using PritaRo.SourceCode.Eula;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheEulaIsAGateUntilAcceptedAndAcceptedOnlyOnce()
        {
            // A stored EULA version of 0 makes the restarted app show the EULA again.
            Phone.OnMain(() => { DatabaseHandler.EulaHandler.SetEulaVersion(0); return 0; });
            Phone.Restart();
            var eula = Phone.WaitFor<EulaPage>();
            Phone.Tap(eula, "Decline");
            // The same page instance after Decline shows the app did not navigate away.
            Assert.Same(eula, Phone.WaitFor<EulaPage>());

            Phone.Tap(eula, "Accept");
            Phone.WaitFor<MainHomePage>();
            var root = Assert.IsType<RootPage>(Phone.OnMain(() => App.thisApp.MainPage));
            Assert.IsType<ManagePartnerPortalAccountPage>(Phone.OnMain(() => root.Flyout));

            // Printed gathers the lines logged during the restart; once accepted, start-up shows
            // the first animation page and no EULA page.
            var shown = Phone.Printed(() => { Phone.Restart(); Phone.WaitFor<MainHomePage>(); }, _ => true);
            Assert.Contains("page: PritaRo.FirstAnimationPage", shown);
            Assert.DoesNotContain(shown, line => line.Contains("EulaPage"));
        }

        [Fact]
        public void APickedProductIsShownFiltersTheHomeListAndComesBackAfterARestart()
        {
            // Storing the product line of a fresh ProductType clears the remembered choice, so
            // home starts without Express Ticket.
            Phone.OnMain(() => { DatabaseHandler.LastSelectedProductType.SetLastProductType(new App.ProductType().GetProductLine()); return 0; });
            Phone.Restart();
            var home = Phone.Home();
            Assert.DoesNotContain("Express Ticket", Phone.MenuNames(home));

            Phone.Tap(Phone.Find<CustomLabel>(home, l => l.GestureRecognizers.Count > 0));
            Phone.Tap(Phone.WaitFor<ProductSelectionPage>(), "Product Selector");
            var selector = Phone.WaitFor<ProductSelectorPage>();
            Phone.Tap(Phone.OnMain(() => selector.FindByName<StackLayout>("RecorderLayout")));
            // Each call passes the previous page, so the model step waits for a new
            // ProductModelSelectorPage instead of reusing the family list.
            var families = Pick(null, "8000 Series", p => p.productFamily);
            Pick(families, "8516", p => p.productModel);

            home = Phone.WaitFor<MainHomePage>();
            Assert.NotNull(Phone.Find<CustomLabel>(home, l => l.Text == "8516"));
            Assert.Contains("Express Ticket", Phone.MenuNames(home));

            Phone.Restart();
            home = Phone.Home();
            Assert.Equal("8000 Series", Phone.OnMain(() => App.SelectedProductType.family));
            Assert.NotNull(Phone.Find<CustomLabel>(home, l => l.Text == "8516"));
        }

        static Page Pick(Page before, string text, System.Func<ProductModelSelectorPage.ProductClass, string> shown)
        {
            // Family and model lists use the same page type, hence the p != before test. First
            // throws if no item's shown text matches.
            var page = (ProductModelSelectorPage)Phone.WaitFor(p => p is ProductModelSelectorPage && p != before);
            Phone.OnMain(() =>
            {
                var list = page.FindByName<ListView>("ProductModelList");
                list.SelectedItem = list.ItemsSource.Cast<ProductModelSelectorPage.ProductClass>().First(p => shown(p) == text);
                return 0;
            });
            Phone.Tap(page, "Select");
            return page;
        }
    }
}
