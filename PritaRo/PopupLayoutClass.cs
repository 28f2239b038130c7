/*
 * Simple holders: a StackLayout and a layout gesture recognizer that each carry an integer
 * Position, plus an LED description entry with title, text and two integer flags.
 */
using Xamarin.Forms;
namespace PritaRo {
    public class PopupLayoutClass : StackLayout {

        public int Position { get; set; }
    }
    public class LayoutBack4Leds : LayoutGestureRecognizer {
        public int Position { get; set; }
    }
    public class LedDescriptionClass {
        public int notLast { get; set; }
        public int notFirst { get; set; }
        public string description { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Both flags start at 1; title and description stay null until assigned.
        /// </summary>
        public LedDescriptionClass ()
        {
            notLast = 1;
            notFirst = 1;
        }
    }

}
