/*
 * One-way Xamarin.Forms binding converters. One turns a byte array into an image source, and the
 * other shows an enum by its translated name. Both throw NotSupportedException on ConvertBack.
 */
using System;
using System.Globalization;
using System.IO;
using HiveMonitoring.Extensions;
using Xamarin.Forms;

namespace HiveMonitoring.Converters
{
    public class ByteArrayImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is byte[] bytes ? ImageSource.FromStream(() => new MemoryStream(bytes)) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// Shows an enum value by its translation, keyed by type and member name (e.g. "GraphIntervalWeek").
    /// </summary>
    public class EnumToStringConverter : IValueConverter
    {
        public static string GetTranslation(Enum value) => $"{value.GetType().Name}{value}".Translate();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Enum e ? GetTranslation(e) : value?.ToString();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
