/*
 * Maps enum members to the text of their DescriptionAttribute and back, using two dictionaries
 * filled once in the static constructor. Members without that attribute are left out of both maps.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Torritix.Obviria.FrameworkCore
{
    public static class EnumEx<T>
    {
        private static readonly Dictionary<T, string>      _EnumToDescription;
        private static readonly Dictionary<string, T>      _DescriptionToEnum;
        
        static EnumEx()
        {
            _EnumToDescription = new Dictionary<T, string>();
            _DescriptionToEnum = new Dictionary<string, T>();

            foreach (var info in typeof(T).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (info.GetCustomAttributes(false).OfType<System.ComponentModel.DescriptionAttribute>().FirstOrDefault() is { } description)
                {
                    // Enum.Parse on the field name recovers the member's value. Two members with
                    // the same value, or with the same description, make Add throw, and type
                    // initialization fails.
                    var tValue = (T)Enum.Parse(typeof(T), info.Name, false);
                    var strValue = description.Description;

                    _EnumToDescription.Add(tValue, strValue);
                    _DescriptionToEnum.Add(strValue, tValue);
                }
            }
            
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetValue(string strDescription)
        {
            // Lookup is exact and case-sensitive. Unknown text throws KeyNotFoundException, while
            // TryGetValue returns false instead.
            return _DescriptionToEnum[strDescription];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryGetValue(string strDescription, out T value)
        {
            return _DescriptionToEnum.TryGetValue(strDescription, out value!);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetDescription(T eValue)
        {
            // Throws KeyNotFoundException for a member with no description, while
            // TryGetDescription returns false instead.
            return _EnumToDescription[eValue];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryGetDescription(T eValue, out string description)
        {
            return _EnumToDescription.TryGetValue(eValue, out description!);
        }        
    }
}
