using System;

namespace XLib
{
    /// <summary>
    /// Converts enum types to/from their integer equivalents, and has the advantage (compared to
    /// standard functions) that it doesn't throw exceptions and just logs errors instead.
    /// </summary>
    public class XEnumIntConverter
    {
        /// <summary>
        /// There is no check on this type. A null or non-enum type makes every ConvertToEnum call
        /// log an error and return null.
        /// </summary>
        private Type _enumType;

        /// <summary>
        /// Constructor takes the type of the enum class.  For example `new XEnumIntConverter(typeof(MyEnumType))`.
        /// </summary>
        /// <param name="enumType">The type of the enumeration to be converted.</param>
        public XEnumIntConverter(Type enumType)
        {
            _enumType = enumType;
        }

        /// <summary>
        /// Convert an integer value to its corresponding enum value.
        /// </summary>
        /// <param name="value">The integer value.</param>
        /// <returns>The corresponding enum value, or null if the conversion failed.</returns>
        public Enum ConvertToEnum(int value)
        {
            // Null tells the caller the conversion failed.
            Enum enumValue = null;
            try
            {
                // Enum.ToObject does not check for defined members, so a number with no matching
                // member still returns an enum value.
                enumValue = (Enum)Enum.ToObject(_enumType, value);
            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
            return enumValue;
        }

        /// <summary>
        /// Convert an enum value to its corresponding integer value.
        /// </summary>
        /// <param name="value">The enum value.</param>
        /// <returns>The corresponding integer value, or 0 if the conversion failed.</returns>
        public int ConvertToInt(object value)
        {
            int intValue = 0;
            try
            {
                // A null value gives 0, the same result as a failure, and 0 may also be a real
                // member value.
                if (value != null)
                {
                    // ChangeType goes through IConvertible, so an enum converts to its underlying
                    // number. A value outside the int range throws OverflowException and comes out
                    // as 0.
                    intValue = (int)Convert.ChangeType(value, typeof(int));
                }
            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
            return intValue;
        }
    }
}
