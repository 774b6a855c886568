/*
 * Holds a one-way WPF binding converter that changes a string's letter case, upper case by
 * default, and a plain holder pairing two image sources with a word dictionary mapping. The
 * converter turns non-string values into an empty string and refuses to convert back.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Shared;

namespace GuiWInFrame;

[ValueConversion(typeof(string), typeof(string))]
public class CaseConverter : IValueConverter
{
    public CaseConverter()
    {
        Case = CharacterCasing.Upper;
    }

    public CharacterCasing Case { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var sValue = value as string;
        if (sValue == null) return string.Empty;

        switch (Case)
        {
            case CharacterCasing.Lower:
                // ToLower and ToUpper here use the current culture, not the culture argument
                // passed to Convert.
                return sValue.ToLower();
            case CharacterCasing.Normal:
                return sValue;
            case CharacterCasing.Upper:
                return sValue.ToUpper();
            default:
                return sValue;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public class DictionarySource
{
    public ImageSource? FromSource { get; set; }

    public ImageSource? ToSource { get; set; }

    public WordDictMapping? Mapping { get; set; }
}
