/*
 * Turns any bound value into its text and changes its case according to the converter parameter,
 * using the binding's culture; it converts one way only.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace GarviNex.Converters;

/// <summary>
/// Upper-cases a string with ConverterParameter=upper and lower-cases it with lower.
/// </summary>
public class TextCaseConverter : IValueConverter
{
    /// <summary>
    /// A null value gives null. Any other parameter, including null, returns the text unchanged;
    /// the match is case-sensitive, so "Upper" leaves "Save" as "Save".
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        string? text = value?.ToString();
        return parameter?.ToString() switch
        {
            "upper" => text?.ToUpper(culture),
            "lower" => text?.ToLower(culture),
            _ => text
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
