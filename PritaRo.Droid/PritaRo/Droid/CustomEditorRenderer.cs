/*
 * Android renderer that styles CustomEditor as a black-bordered, multiline text box without
 * suggestions, and adds a one-shot command for replacing its text with the cursor at the end.
 * Styling happens once in OnElementChanged. Later property changes go to the base renderer, and
 * only SetCursorToEndText is handled here.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xamarin.Forms.Platform.Android;
using Console = System.Console;
using PritaRo;
using PritaRo.Droid;
using String = System.String;

[assembly: ExportRenderer(typeof(PritaRo.CustomEditor), typeof(CustomEditorRenderer))]

namespace PritaRo.Droid
{
    internal class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                var editText = (EditText)GetChildAt(0);
                if (editText != null)
                {
                    editText.SetPadding(editText.PaddingLeft +10 , editText.PaddingTop + 10, editText.PaddingRight + 10, editText.PaddingBottom + 10);
                }

                // ReadOnly is read at creation only. Clearing the key listener stops typing, and
                // the focus and click flags keep the field from being activated.
                if (((CustomEditor) Element).ReadOnly)
                {
                    Control.KeyListener = null;
                    Control.Focusable = false;
                    Control.Clickable = false;
                    Control.SetTextIsSelectable(false);
                }

                var gd = new GradientDrawable();
                gd.SetShape(ShapeType.Rectangle);
                gd.SetStroke(5, Xamarin.Forms.Color.Black.ToAndroid());


                Control.SetTextColor(Xamarin.Forms.Color.Black.ToAndroid());
                Control.Background = gd;

                // Text size in scale-independent pixels: 24 on tablets, 16 otherwise.
                int val = Device.Idiom == TargetIdiom.Tablet ? 24 : 16;

                Control.SetTextSize(ComplexUnitType.Sp, val);

                // Newlines become <br> before the HTML parse, so line breaks survive it, and any
                // markup already in the text is shown as formatting.
                ISpanned html_content = Html.FromHtml(Control.Text.Replace("\n", "<br>"), FromHtmlOptions.ModeLegacy);
                Control.TextFormatted = html_content;

                Control.Background = gd;

                Control.InputType = InputTypes.TextFlagNoSuggestions | InputTypes.ClassText | InputTypes.TextFlagMultiLine;              
            }

        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == CustomEditor.SetCursorToEndTextProperty.PropertyName)
            {
                var editor = (CustomEditor)Element;
                // The property works as a command. A non-empty value replaces the text and puts
                // the cursor after its last character, then the property is reset to an empty
                // string, whose own change notification stops here. Text set this way is not
                // HTML-parsed.
                if(editor.SetCursorToEndText == "")
                {                 
                    return;
                }
                Control.Text = editor.SetCursorToEndText;
                Control.SetSelection(editor.SetCursorToEndText.Length, editor.SetCursorToEndText.Length);                
                editor.SetCursorToEndText = "";
            }
          
        }
    }
}
