/*
 * An Editor subclass that starts with a white background at half opacity. It adds three bindable
 * properties: ReadOnly and KeyPressed, both false by default, and SetCursorToEndText, an empty
 * string by default. The wrappers only read and write the bindable store.
 */
using System;
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
            BackgroundColor = Color.White;
            // Opacity applies to the whole control, text included.
            Opacity = .5;
        }

        public bool ReadOnly
        {
            get { return ((bool)GetValue(ReadOnlyProperty)); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public bool KeyPressed
        {
            get { return ((bool)GetValue(KeyPressedProperty)); }
            set { SetValue(KeyPressedProperty, value); }
        }

        public string SetCursorToEndText
        {
            get { return ((string)GetValue(SetCursorToEndTextProperty)); }
            set { SetValue(SetCursorToEndTextProperty, value); }
        }

        public static readonly BindableProperty ReadOnlyProperty = BindableProperty.Create("ReadOnly", typeof(Boolean), typeof(CustomEditor), false);
        public static readonly BindableProperty KeyPressedProperty = BindableProperty.Create("KeyPressed", typeof(Boolean), typeof(CustomEditor), false);
        public static readonly BindableProperty SetCursorToEndTextProperty = BindableProperty.Create("SetCursorToEndText", typeof(string), typeof(CustomEditor), "");


    }
}
