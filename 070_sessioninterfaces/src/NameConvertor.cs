/*
 * Turns names into display text in one of two styles chosen by NameFormat, and ConvertToFieldTitle
 * adds a trailing colon for field labels. Regular splits on dots, trims and lowercases each part,
 * capitalizes its first letter and joins the parts with spaces. TitleCase passes the whole string
 * to en-US TextInfo.ToTitleCase without splitting on dots.
 */
using System;
using System.Text;
using System.Globalization;
using System.CodeDom.Compiler;

namespace sessioninterfaces
{
    public static class NameConvertor
    {
        private static string ConvertRegularName(string value)
        {
            StringBuilder sBuilder = new StringBuilder();
            string[] strArray = value.Split(new char[] { '.' });
            StringBuilder sb = new StringBuilder();
            bool isFirstPassed = true;

            for (int i = 0; i < strArray.Length; i++)
            {
                if (isFirstPassed)
                {
                    isFirstPassed = false;
                }
                else
                {
                    // The space goes in before every part after the first, even blank ones. For
                    // example, "a..b" splits into "a", "" and "b", giving "A", then " ", then "
                    // B", so the result is "A  B" with two spaces.
                    sBuilder.Append(" ");
                }

                if (strArray[i].Trim().Length > 0)
                {
                    strArray[i] = strArray[i].Trim().ToLower();
                    sb = new StringBuilder(strArray[i]);
                    // Replace is limited to index 0 with length 1, so only the first character is
                    // uppercased. For example, " SMITH " becomes "smith" and then "Smith".
                    strArray[i] = sb.Replace(sb[0], sb[0].ToString().ToUpper()[0], 0, 1).ToString();
                    sBuilder.Append(strArray[i]);
                }
            }

            return sBuilder.ToString();
        }

        private static string ConvertAdName( string value )
        {
            TextInfo textInfo = new CultureInfo( "en-US" ).TextInfo;
            // ToTitleCase leaves words that are all uppercase unchanged, so "JOHN smith" becomes
            // "JOHN Smith".
            return textInfo.ToTitleCase( value );
        }

        public static string FormatName( string value, NameFormat targetFormat )
        {
            switch( targetFormat )
            {
                case NameFormat.TitleCase:
                    return ConvertAdName( value );

                case NameFormat.Regular:
                    return ConvertRegularName( value );
            }

            // Reached for any NameFormat value other than TitleCase or Regular.
            throw new ArgumentException( "Incorrect name format specified!" );
        }

        public static string ConvertToFieldTitle( string value, NameFormat targetFormat )
        {
            // For example, Regular with "first.name" gives "First Name:".
            return FormatName( value, targetFormat ) + ":";
        }
    }
}
