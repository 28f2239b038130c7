// Stand-in for Android.Widget and Android.Text: text views keep their text and settings; HTML is reduced to its text.
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Text
{
    [System.Flags]
    public enum InputTypes { ClassText = 1, TextFlagMultiLine = 0x20000, TextFlagNoSuggestions = 0x80000 }
    public enum FromHtmlOptions { ModeLegacy = 0 }

    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;

        public SpannedString(string text) { this.text = text; }

        public override string ToString() => text;
    }

    public static class Html
    {
        /// <summary>The text of the HTML: white space collapsed, &lt;br&gt; a line break, tags dropped, entities decoded.</summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = Regex.Replace(source, @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            // The result carries no spans, so bold, links and other styling are lost; Android's
            // Html.FromHtml keeps them as spans on the text.
            return new SpannedString(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")));
        }
    }

    public static class TextUtils
    {
        public enum TruncateAt { End }
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener : Android.Runtime.IJavaObject
    {
    }
}

// Imported by the app, no member used.
namespace Android.Webkit
{
    public class CookieManager : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public enum BufferType { Normal }

        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        /// <summary>
        /// Setting a spanned text keeps only its characters, where Android's TextView keeps its
        /// spans too.
        /// </summary>
        public Java.Lang.ICharSequence TextFormatted { get => new SpannedString(Text); set => Text = value?.ToString() ?? ""; }
        public GravityFlags Gravity { get; set; }
        public TextUtils.TruncateAt? Ellipsize { get; set; }
        public string Hint { get; set; }
        public InputTypes InputType { get; set; }
        public IKeyListener KeyListener { get; set; }

        public void SetText(string text, BufferType type) => Text = text ?? "";
        /// <summary>
        /// These setters do nothing here; Android's TextView applies them to the view.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetHintTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) { }
        public void SetMaxLines(int maxLines) { }
        public void SetTextIsSelectable(bool selectable) { }
        public void SetIncludeFontPadding(bool includePad) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public void SetSelection(int start, int stop) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }

        public int DividerHeight { get; set; }
        public Drawable Divider { get; set; }
        public bool ScrollingCacheEnabled { get; set; }

        public void SetFooterDividersEnabled(bool footerDividersEnabled) { }
        public void SetHeaderDividersEnabled(bool headerDividersEnabled) { }
    }

    public class HorizontalScrollView : ViewGroup
    {
        public HorizontalScrollView(Context context) : base(context) { }

        public bool SmoothScrollingEnabled { get; set; }
    }

    public class MediaController : ViewGroup
    {
        public MediaController(Context context) : base(context) { }
    }
}
