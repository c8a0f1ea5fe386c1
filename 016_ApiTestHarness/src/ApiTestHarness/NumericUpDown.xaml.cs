/*
 * A numeric up/down control whose long Value is held between MinValue and MaxValue, both bounds
 * included, and is stepped by By through the up and down buttons or typed into the txtNum text
 * box. Every property change passes through OnPropertyChanged. A Value change rewrites the text
 * and raises ValueChanged, and a bound change pulls an out-of-range Value back to MinValue. Typed
 * text is parsed and accepted only within the bounds; otherwise the box is restored from Value.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ApiTestHarness
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        public NumericUpDown()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ByProperty = DependencyProperty.Register("By", typeof(int), typeof(NumericUpDown)
                                                                                            , new FrameworkPropertyMetadata(1));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(long),
                                                                  typeof(NumericUpDown), new FrameworkPropertyMetadata(Int64.MaxValue));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(long),
                                                                 typeof(NumericUpDown), new FrameworkPropertyMetadata(Int64.MinValue));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(long), typeof(NumericUpDown),
                                                                                              new FrameworkPropertyMetadata((long)0));

        public int By
        {
            get { return (int)GetValue(ByProperty); }
            set { SetValue(ByProperty, value); }
        }

        public long MaxValue
        {
            get { return (long)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public long MinValue
        {
            get { return (long)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public long Value
        {
            get { return (long)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Assigning Value here re-enters this method for ValueProperty. Writing txtNum.Text in
        /// turn fires OnValueTextChanged, which parses back the same number.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == MinValueProperty || e.Property == MaxValueProperty)
            {
                if (!IsValueValid(this.Value))
                {
                    this.Value = MinValue;
                }
            }
            else if (e.Property == ValueProperty)
            {
                this.txtNum.Text = this.Value.ToString();

                // ValueChanged is raised only for Value changes, after the text box already shows
                // the new number.
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }

            base.OnPropertyChanged(e);
        }

        void OnDownCommandClick(object sender, RoutedEventArgs e)
        {
            // A step that would leave the range is ignored, not clamped. For example, with Value
            // 3, By 2 and MinValue 2, newValue is 1, so Value stays 3.
            long newValue = this.Value - By;
            if (IsValueValid(newValue))
            {
                this.Value = newValue;
            }
        }

        void OnUpCommandClick(object sender, RoutedEventArgs e)
        {
            long newValue = this.Value + By;
            if (IsValueValid(newValue))
            {
                this.Value = newValue;
            }
        }

        bool IsValueValid(long newValue)
        {
            return !((newValue < MinValue) || (newValue > MaxValue));
        }

        void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            this.txtNum.Text = Value.ToString();
        }

        void OnValueTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtNum.Text) || txtNum.Text.Equals("0"))
            {
                // Empty text always becomes MinValue. "0" becomes 0 when 0 is in range, otherwise
                // MinValue, so with MinValue 5 it gives 5.
                Value = txtNum.Text.Equals("0") && IsValueValid(0) ? 0 : MinValue;
                return;
            }

            long result;
            if (long.TryParse(txtNum.Text, out result))
            {
                if (IsValueValid(result))
                {
                    Value = result;
                    return;
                }
            }

            // Text that is not a number, is out of range or overflows a long is replaced by the
            // current Value. That text then parses back to the same value.
            txtNum.Text = Value.ToString();
        }

        public event EventHandler ValueChanged;
    }
}
