/*
 * Drives the knowledge base search of the Troubleshooting menu and its footer link, with the
 * portal login stored. The search needs its selectors filled in order: the product list, then,
 * after a product is picked, the release list. Only then are the keywords typed and SEARCH tapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    /// <summary>The knowledge base search of a menu page.</summary>
    public class KnowledgeBaseTests
    {
        static void Until(Func<bool> done)
        {
            // Unlike Phone.WaitFor, this loop does not throw after 20 s. It just returns, and the
            // following step fails instead.
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !Phone.OnMain(done); Thread.Sleep(50)) { }
        }

        /// <summary>Taps a selector and picks a line of its popup list, as a user would.</summary>
        static void Pick(Page page, string selector, string popup, string text) => Phone.OnMain(() =>
        {
            var tap = page.FindByName<CustomSelector>(selector);
            // The tap opens the popup, whose first ListView holds the choices.
            tap.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tap);
            var list = Phone.Find<ListView>(page.FindByName<CustomListPopup>(popup), l => true);
            // The row is matched by reflection on its "text" property. First throws if no row has
            // that text.
            list.SelectedItem = list.ItemsSource.Cast<object>().First(o => (string)o.GetType().GetProperty("text").GetValue(o) == text);
            return 0;
        });

        /// <summary>Whether the selector has its list (the page fills it once the server answered).</summary>
        static bool Filled(Page page, string selector) =>
            typeof(CustomSelector).GetField("sourceList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page.FindByName<CustomSelector>(selector)) is string[] list && list.Length > 1;

        [Fact]
        public void ASearchListsTheIssuesAndOneOpensWithItsFields()
        {
            Phone.StoreLogin();
            try
            {
                var search = (KnowledgeBaseSearch)Phone.Open("Recorder;8000 Series;8516;;", "Troubleshooting", "Knowledge Base");
                Until(() => Filled(search, "ProductSelector"));
                Pick(search, "ProductSelector", "SelectionProductPopupLayout", "8000 Series");
                // The release list is only filled after a product has been picked, so these steps
                // must run in this order.
                Until(() => Filled(search, "ReleaseSelector"));
                Pick(search, "ReleaseSelector", "SelectionReleasePopupLayout", "All Releases");
                // The assignment yields the string, which gives OnMain its result type.
                Phone.OnMain(() => search.FindByName<Entry>("KeywordsEntry").Text = "PoE");
                Phone.Tap(search, "SEARCH");
                var kb = Phone.OnMain(() => search.FindByName<ListView>("KBListView"));
                Until(() => kb.ItemsSource != null);
                // Assert.Single fails unless exactly one issue is listed, and returns it.
                var issue = Assert.Single(Phone.OnMain(() => kb.ItemsSource.Cast<ForKnowledgeBaseListView>().ToList()));
                Assert.Equal("1027", issue.IssueId);
                // Tapping row 0 opens that issue's details page.
                Phone.OnMain(() => { kb.NotifyRowTapped(0, null); return 0; });
                var details = Phone.WaitFor<KnowledgeBaseDetails>();
                Assert.Contains("second PoE switch", Phone.OnMain(() => details.FindByName<Editor>("DescriptionEntry").Text));
                Assert.Contains("Power-cycle", Phone.OnMain(() => details.FindByName<Editor>("WorkaroundEntry").Text));
            }
            finally { Phone.ForgetLogin(); }
        }

        [Fact]
        public void TheFooterOpensThePortalKnowledgeBaseWithTheLogin()
        {
            Phone.StoreLogin();
            try
            {
                var menu = Phone.Open("Recorder;8000 Series;8516;;", "Troubleshooting");
                Phone.Tap(Phone.Find<Label>(menu, l => l.Text == "Knowledge Base"));
                Assert.Equal("Knowledge Base", Phone.WaitFor<PortalKnowledgeBasePage>().Title);
            }
            finally { Phone.ForgetLogin(); }
        }
    }
}
