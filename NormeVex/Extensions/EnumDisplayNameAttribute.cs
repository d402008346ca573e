using System;

namespace NormeVex.Extensions
{
    /// <summary>
    /// The name shown for an enum value, read by ExtensionMethods.DisplayName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDisplayNameAttribute : Attribute
    {
        public EnumDisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }
    }
}
