/*
 * Stand-in for the WPF toolkit's TimePicker, which no registry here serves. It offers only what
 * PostTab.xaml uses: Value (bound two-way), Format and FormatString, under the toolkit's XML
 * namespace. The time is shown and typed as text in FormatString; a text that does not parse
 * leaves Value as it was.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        ShortTime,
        LongTime,
        Custom
    }

    public class TimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TimePicker)d).ShowValue()));

        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(nameof(Format), typeof(DateTimeFormat), typeof(TimePicker),
            new PropertyMetadata(DateTimeFormat.ShortTime, (d, e) => ((TimePicker)d).ShowValue()));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(TimePicker),
            new PropertyMetadata(null, (d, e) => ((TimePicker)d).ShowValue()));

        public DateTime? Value
        {
            get => (DateTime?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public DateTimeFormat Format
        {
            get => (DateTimeFormat)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }

        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set => SetValue(FormatStringProperty, value);
        }

        private string Pattern => Format == DateTimeFormat.Custom && !string.IsNullOrEmpty(FormatString) ? FormatString : (Format == DateTimeFormat.LongTime ? "T" : "t");

        private void ShowValue()
        {
            Text = Value?.ToString(Pattern, CultureInfo.CurrentCulture) ?? "";
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (DateTime.TryParseExact(Text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime time))
            {
                var date = (Value ?? DateTime.Today).Date;
                Value = date.Add(time.TimeOfDay);
            }
            ShowValue();
        }
    }
}
