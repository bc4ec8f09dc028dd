using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace ZalneVan;

/// <summary>
/// Converter that shows an element only when the bound image file path exists
/// </summary>
public class ImageToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Checks the disk on every binding update; an empty, missing or non-string value collapses the
    /// element instead of leaving an empty gap.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string path && !string.IsNullOrEmpty(path) && File.Exists(path))
        {
            return Visibility.Visible;
        }
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // One-way only: a bound target never writes a visibility value back to the path.
        return Binding.DoNothing;
    }
}
