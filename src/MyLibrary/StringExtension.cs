/*
 * Wraps DateTime.TryParse as a string extension, parsing with the current culture.
 */
using System;

namespace MyLibrary
{
    public static class StringExtension
    {
        //文字是否為有效的日期時間
        public static bool IsValidDate(this string value, out DateTime date)
        {
            return DateTime.TryParse(value, out date);
        }
    }
}
