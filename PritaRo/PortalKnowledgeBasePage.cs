/*
 * Opens a knowledge-base portal page that can be given search keywords and writes them into the
 * page's search-terms box once the page is ready. The four-argument constructor takes the keywords
 * from the text after the first '*' of its last argument. SelectControl looks up the
 * "knowledge-base-search" element through JavaScript, either by polling after load or by one
 * delayed retry before it, then fills the terms box and returns the lookup result. OnDisappearing
 * sets a shared flag that ends the waiting and skips the fill.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace PritaRo
{
    public class PortalKnowledgeBasePage : PortalWebPage
    {
        /// <summary>
        /// Set once the page disappears and read by SelectControl between its waits, so no work
        /// happens for a page that is gone.
        /// </summary>
        bool stopSearchingForControl;
        string searchKeywords = "";

        public PortalKnowledgeBasePage(string title, string url, string selectControl)
            : base(title, url, selectControl)
        {
        }

        public PortalKnowledgeBasePage(string title, string url, string selectControl, string paramSearchKeywords)
            : base(title, url, selectControl)
        {
            // The literal text "null" means no keywords were passed, so searchKeywords stays empty
            // and SelectControl skips the fill.
            if (paramSearchKeywords != "null")
            {
                var all = paramSearchKeywords.Split('*');
                var product = all[0];

                if (product.Contains("8000"))
                {
                    product = "All 8000 Series";
                }
                else if (product.Contains("4000"))
                {
                    product = "All 4000 Series";
                }
                else if (product.Contains("ameras"))
                {
                    product = "All Cameras";
                }
                else if (product.ToLower().Contains("x-series"))
                {
                    product = "All X-Series";
                }
                else if (product.ToLower().Contains("el series"))
                {
                    product = "All EL Series";
                }
                else if (product.ToLower().Contains("ridesafe xt"))
                {
                    product = "All RideSafe XT";
                }
                // Only the second '*' part is used, with ';' turned into spaces: "A*pump;seal"
                // gives "pump seal". Any further parts are ignored.
                if (all.Length > 1)
                {
                    this.searchKeywords = all[1].Replace(';', ' ');
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            stopSearchingForControl = true;
        }

        protected override async Task<string> SelectControl()
        {
            string searchCtrl = null;
            const int kMaxSeconds = 5000;

            if (webPageLoaded)
            {
                // Once the page has loaded, this polls once a second until the box appears, the
                // page goes away or the 5000 ms the redirect is given have passed (with wrong
                // stored credentials the box never appears and the page would stay hidden).
                int waitedSeconds = 0;
                // With kMaxSeconds / 1000 = 5, waitedSeconds takes the values 0 to 4 before the
                // test fails, so there are at most five lookups, each followed by a 1 s delay.
                while (searchCtrl == null && !stopSearchingForControl && waitedSeconds++ < kMaxSeconds / 1000)
                {
                    searchCtrl = await browser.EvaluateJavaScriptAsync(@"document.getElementById(""knowledge-base-search"")");
                    await Task.Delay(1000); // 1 seconds delay
                }
            }
            else
            {
                searchCtrl = await browser.EvaluateJavaScriptAsync(@"document.getElementById(""knowledge-base-search"")");
                // This branch runs before the page has loaded. It checks once, and if a login is
                // still needed it waits the full 5000 ms and then retries once, unless the page
                // has gone.
                if (searchCtrl == null && needInitialLogin)
                {
                    await Task.Delay(kMaxSeconds);
                    if (!stopSearchingForControl)
                    {
                        searchCtrl = await browser.EvaluateJavaScriptAsync(@"document.getElementById(""knowledge-base-search"")");
                    }
                }
            }
            if (searchKeywords != "" && !stopSearchingForControl)
            {
                // SerializeObject turns the keywords into a quoted, escaped JavaScript string, so
                // quotes in them stay inside the literal. This step runs whether or not searchCtrl
                // was found.
                await browser.EvaluateJavaScriptAsync(@"document.getElementById(""knowledge-base-search-terms"").value = " + JsonConvert.SerializeObject(searchKeywords));
            }
            return searchCtrl;
        }
    }
}
