/*
 * Integer input with up and down repeat buttons, limited to MIN_VALUE through MAX_VALUE. Value is
 * a dependency property that binds two-way by default and is coerced on every set. The buttons and
 * the text box just write to Value, and the coercion clamps the result. The constructor builds the
 * whole visual tree in code: a TextBox bound to Value, with a two-row column of buttons docked to
 * its right.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace PrControlsLibrary
{
    /// <summary>
    /// 数値入力（上下ボタン付き）
    /// </summary>
    public class PrNumericUpDown : UserControl
    {
        /// <summary>最小値</summary>
        public const int MIN_VALUE = 1;
        /// <summary>最大値</summary>
        public const int MAX_VALUE = 999;

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(PrNumericUpDown),
                new FrameworkPropertyMetadata(MIN_VALUE, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, OnCoerceValue));

        /// <summary>
        /// 値（MIN_VALUE から MAX_VALUE まで）
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            int value = (int)baseValue;
            // Example: typing 5000 gives 999, and pressing down at 1 sets 0, which becomes 1;
            // values in range pass through unchanged.
            return (value < MIN_VALUE) ? MIN_VALUE : (value > MAX_VALUE) ? MAX_VALUE : value;
        }

        public PrNumericUpDown()
        {
            TextBox txtValue = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            // The text goes back to Value through normal binding conversion, by default when the
            // box loses focus; text that does not convert to an int leaves Value unchanged.
            txtValue.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = this, Mode = BindingMode.TwoWay });

            RepeatButton btnUp = new RepeatButton { Content = "▲", FontSize = 6 };
            // RepeatButton keeps raising Click while it is held, so holding a button steps
            // repeatedly; at the limits each step is undone by coercion.
            btnUp.Click += (s, e) => this.Value++;
            RepeatButton btnDown = new RepeatButton { Content = "▼", FontSize = 6 };
            btnDown.Click += (s, e) => this.Value--;

            UniformGrid grdButtons = new UniformGrid { Rows = 2, Columns = 1, Width = 16 };
            grdButtons.Children.Add(btnUp);
            grdButtons.Children.Add(btnDown);

            DockPanel pnl = new DockPanel();
            DockPanel.SetDock(grdButtons, Dock.Right);
            pnl.Children.Add(grdButtons);
            // The text box is added last, so the DockPanel stretches it over the space left of the
            // buttons.
            pnl.Children.Add(txtValue);
            this.Content = pnl;
        }
    }
}
