/*
 * Translates between two enums that mirror each other. On first use, the static constructor checks
 * that both share an underlying type. It also checks that their member names and values match
 * pairwise, in the order Enum.GetNames and Enum.GetValues return them. On a mismatch it throws,
 * which surfaces as TypeInitializationException.
 */
namespace Torritix.Obviria.FrameworkCore
{
    public static class EnumConverter<T1, T2>
        where T1 : Enum
        where T2 : Enum
    {
        static EnumConverter()
        {
            var enumType1 = typeof(T1);
            var enumType2 = typeof(T2);

            var enumObjType1 = Enum.GetUnderlyingType(enumType1);
            var enumObjType2 = Enum.GetUnderlyingType(enumType2);
                        
            if ((enumObjType1 != enumObjType2) ||
                !(Enum.GetNames(enumType1)
                      .Zip(Enum.GetValues(enumType1).Cast<object>(), (name, value) => new { Name = name, Value = value })
                      .Zip(Enum.GetNames(enumType2)
                               .Zip(Enum.GetValues(enumType2).Cast<object>(), (name, value) => new { Name = name, Value = value }),
                           (left, right) => new { Left = left, Right = right })
                      .All(item => item.Left.Name.Equals(item.Right.Name) &&
                                   Convert.ChangeType(item.Left.Value, enumObjType1).Equals(Convert.ChangeType(item.Right.Value, enumObjType1)))))
            {
                throw new InvalidOperationException($"\"{enumType1.FullName}\" does not match \"{enumType2.FullName}\"");
            }
        }

        public static T2 Translate(T1 value)
        {
            // Boxing and then unboxing reinterprets the value, which works because both enums
            // share an underlying type; no name lookup takes place.
            return (T2)(object)value;
        }

        public static T1 Translate(T2 value)
        {
            return (T1)(object)value;
        }
    }
}
