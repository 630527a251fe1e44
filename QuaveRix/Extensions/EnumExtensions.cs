using System;
using QuaveRix.Services;

namespace QuaveRix.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Resource key of an enum value, boxed or not: "EnumTypeName_MemberName", e.g.
        /// Genre.Casual gives "Genre_Casual".
        /// </summary>
        public static string EnumToResourceKey(this object enumValue)
        {
            var type = enumValue.GetType();
            return type.Name + "_" + Enum.GetName(type, enumValue);
        }

        public static IDownloadStatusAware.Status SetFlag(this IDownloadStatusAware.Status status, IDownloadStatusAware.Status flag)
        {
            return status | flag;
        }

        public static IDownloadStatusAware.Status RemoveFlag(this IDownloadStatusAware.Status status, IDownloadStatusAware.Status flag)
        {
            return status & ~flag;
        }
    }
}
