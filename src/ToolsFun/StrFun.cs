/*
 * Pulls a leading signed integer out of any value's text.
 */
using System;
using System.Text.RegularExpressions;

namespace ToolsFun
{
    public static class StrFun
    {
        //取出文字開頭的整數，沒有數字(含DBNull、空字串)回傳0
        public static int atoi(object value)
        {
            Match tmpMatch = Regex.Match(Convert.ToString(value).TrimStart(), @"^[+-]?\d+");
            // For " -42abc" the match is -42; int.Parse throws when the digits exceed the int
            // range.
            return tmpMatch.Success ? int.Parse(tmpMatch.Value) : 0;
        }
    }
}
