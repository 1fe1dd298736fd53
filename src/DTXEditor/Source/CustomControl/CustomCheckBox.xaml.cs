/*
 * Wraps the XAML's inner check box in a user control that exposes IsChecked and Content as
 * dependency properties. It re-raises the inner box's Checked and Unchecked events with this
 * control as the sender.
 */
using System.Windows;
using System.Windows.Controls;

namespace DTXEditor.Source.CustomControl
{
    // CustomCheckBox.xaml 的交互逻辑
    public partial class CustomCheckBox : UserControl
    {
        public CustomCheckBox()
        {
            InitializeComponent();
            // These subscriptions need InternalCheckBox, so they must come after
            // InitializeComponent. Handlers of the outer events get the wrapper as sender but the
            // inner box's event args.
            InternalCheckBox.Checked += (s, e) => Checked?.Invoke(this, e);
            InternalCheckBox.Unchecked += (s, e) => Unchecked?.Invoke(this, e);
        }

        /// <summary>
        /// Defaults to unchecked (false) until set or bound.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
                DependencyProperty.Register(ResourceStrings.Lookup.DecryptString(unchecked(-434220588 - -1502686614) ^ 1068459126), typeof(bool), typeof(CustomCheckBox),
                        new PropertyMetadata(false));


        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(ResourceStrings.Lookup.DecryptString(1030695226 ^ 1992927521 ^ 1269209897), typeof(object), typeof(CustomCheckBox), new PropertyMetadata(null));

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;


    }
}
