/*
 * Tests the 8000-series LED troubleshooting page. A recording LED is set through its popup, the
 * matching faults are read from the type list, and, for the red pattern, the fault's steps and
 * sub-steps are opened.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace PritaRo.Tests
{
    public class LedTroubleshootingTests
    {
        [Fact]
        public void ARedRecLedFindsTheDriveFaultAndItsSteps()
        {
            var leds = (FourLedsFilterPage)Phone.Open("Recorder;8000 Series;8516;;", "Troubleshooting", "LED Troubleshooting");
            Phone.Tap(Phone.OnMain(() => leds.FindByName<View>("RecTapLayout")));
            // The popup's first child is the choice; tapping it sets the LED to red solid.
            Phone.Tap(Phone.OnMain(() => leds.FindByName<AbsoluteLayout>("PopupLedRedSolidLayout1Column").Children[0]));
            var faults = Phone.OnMain(() => ((IEnumerable<MainXMLHandler.Group>)leds.FindByName<ListView>("Leds8000TypeListView").ItemsSource).ToList());
            Assert.Equal(new[] { "Hard drive failure" }, faults.Select(f => f.title));

            // Calls the page's tap handler directly, with event args that carry the first fault.
            Phone.OnMain(() => { leds.ListViewTapped(leds.FindByName<ListView>("Leds8000TypeListView"), new ItemTappedEventArgs(null, faults[0], 0)); return 0; });
            var steps = Phone.WaitFor<TroubleshootingStepsPage>();
            Assert.Contains("Check the hard drives", Phone.OnMain(() => ((IEnumerable<MainXMLHandler.Step>)steps.FindByName<ListView>("TSStepsListView").ItemsSource).Select(s => s.title).ToList()));

            // Tapping the first step opens its sub-steps page.
            Phone.OnMain(() => { steps.FindByName<ListView>("TSStepsListView").NotifyRowTapped(0, null); return 0; });
            Phone.WaitFor<TroubleshootingSubStepsPage>();
        }

        [Fact]
        public void APatternThatMatchesNothingShowsAnEmptyList()
        {
            var leds = (FourLedsFilterPage)Phone.Open("Recorder;8000 Series;8516;;", "Troubleshooting", "LED Troubleshooting");
            Phone.Tap(Phone.OnMain(() => leds.FindByName<View>("RecTapLayout")));
            Phone.Tap(Phone.OnMain(() => leds.FindByName<AbsoluteLayout>("PopupLedGreenSolidLayout1Column").Children[0]));
            // Assert.Empty throws on a null source, so an unmatched pattern must give an empty
            // list, not null.
            Assert.Empty(Phone.OnMain(() => (IEnumerable<MainXMLHandler.Group>)leds.FindByName<ListView>("Leds8000TypeListView").ItemsSource));
        }
    }
}
