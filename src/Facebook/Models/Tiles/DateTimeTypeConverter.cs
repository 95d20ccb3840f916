/*
 * A TypeConverter that turns strings into DateTime values and any value back into a string.
 * Conversions involving other types go to the base class.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Facebook.Models.Tiles
{
    public class DateTimeTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType.Equals(typeof(string)))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType.Equals(typeof(string)))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                try
                {
                    // DateTime.Parse uses the supplied culture, or the current culture when none
                    // is given.
                    return DateTime.Parse(value.ToString(), culture);
                }
                catch
                {
                    // Any parse failure surfaces as a bare InvalidCastException, and the original
                    // exception and message are dropped.
                    throw new InvalidCastException();
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType.Equals(typeof(string)))
            {
                // ToString also uses the current culture, so text produced here parses back
                // reliably only under the same culture.
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
