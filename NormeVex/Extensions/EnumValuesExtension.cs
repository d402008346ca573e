/*
 * Makes every value of a chosen enum type available from XAML. The type comes either as the
 * constructor argument or through the EnumType property.
 */
using System;
using System.Windows.Markup;

namespace NormeVex.Extensions
{
    //will pass EnumType and will return list of enum
    [MarkupExtensionReturnType(typeof(object[]))]
    public class EnumValuesExtension : MarkupExtension
    {
        public EnumValuesExtension() { }

        public EnumValuesExtension(Type enumType)
        {
            EnumType = enumType;
        }

        [ConstructorArgument("enumType")]
        public Type EnumType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (EnumType == null)
                throw new ArgumentException("The enum type is not set");

            // Enum.GetValues throws ArgumentException when the type is not an enum.
            return Enum.GetValues(EnumType);
        }
    }
}
