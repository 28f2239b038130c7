/*
 * A BoxView subclass that adds bindable properties for a border (width, radius, color), a current
 * box width and color, an opaque flag and an associated MainXMLHandler.Group, so they can be set
 * in code or bound from XAML. Each property is registered with nameof its wrapper, so the
 * registered name matches the property name. The wrappers only read and write the bindable store.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomBoxView : BoxView
    {
        /// <summary>
        /// No default value is passed, so it reads the type's default until set.
        /// </summary>
        public static readonly BindableProperty AssociatedGroupProperty = BindableProperty.Create(nameof(AssociatedGroup), typeof(MainXMLHandler.Group), typeof(CustomBoxView));

        public MainXMLHandler.Group AssociatedGroup
        {
            get => (MainXMLHandler.Group)GetValue(AssociatedGroupProperty);
            set => SetValue(AssociatedGroupProperty, value);
        }
        
        /// <summary>
        /// BorderWidth, BorderRadius and CurrentBoxWidth all default to 0.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(CustomBoxView), 0);

        public int BorderWidth
        {
            get => (int)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
        
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(nameof(BorderRadius), typeof(int), typeof(CustomBoxView), 0);

        public int BorderRadius
        {
            get => (int)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }
        
        public static readonly BindableProperty CurrentBoxWidthProperty = BindableProperty.Create(nameof(CurrentBoxWidth), typeof(int), typeof(CustomBoxView), 0);

        public int CurrentBoxWidth
        {
            get => (int)GetValue(CurrentBoxWidthProperty);
            set => SetValue(CurrentBoxWidthProperty, value);
        }
        
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        public static readonly BindableProperty NotTransparentProperty = BindableProperty.Create(nameof(NotTransparent), typeof(bool), typeof(CustomBoxView), false);
        
        public bool NotTransparent
        {
            get => (bool)GetValue(NotTransparentProperty);
            set => SetValue(NotTransparentProperty, value);
        }
        
        /// <summary>
        /// Both color properties default to black when never set.
        /// </summary>
        public static readonly BindableProperty BoxBorderColorProperty = BindableProperty.Create(nameof(BoxBorderColor), typeof(Color), typeof(CustomBoxView), Color.Black);

        public Color BoxBorderColor
        {
            get => (Color)GetValue(BoxBorderColorProperty);
            set => SetValue(BoxBorderColorProperty, value);
        }
        
        public static readonly BindableProperty CurrentBoxColorProperty = BindableProperty.Create(nameof(CurrentBoxColor), typeof(Color), typeof(CustomBoxView), Color.Black);

        public Color CurrentBoxColor
        {
            get => (Color)GetValue(CurrentBoxColorProperty);
            set => SetValue(CurrentBoxColorProperty, value);
        }

    }
}
