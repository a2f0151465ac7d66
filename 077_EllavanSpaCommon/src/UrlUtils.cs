/*
 * String helpers for URLs: dropping one trailing slash, wildcard matching after a trailing slash
 * is trimmed from both sides, and cutting a document URL back to its site collection root.
 */
namespace Ellavan.Spa.Common 
{
    using System;
    using System.Linq;

    /// <summary>
    /// Provides a set of methods to work with Url
    /// </summary>
    public static class UrlUtils
    {
        #region Static Methods

        /// <summary>
        /// Remove last slash from URL end
        /// </summary>
        /// <param name="url">URL to process</param>
        /// <returns>URL without slash</returns>
        public static string GetUrlWithoutLastSlash(this string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            return url.EndsWith("/", StringComparison.OrdinalIgnoreCase)
                ? url.Remove(url.Length - 1)
                : url;
        }

        public static bool IsMatchWildcard(string pattern, string str)
        {
            if (pattern == null || str == null)
            {
                return false;
            }

            if (str.EndsWith("/", StringComparison.OrdinalIgnoreCase)) 
            {
                str = str.Remove(str.LastIndexOf('/'));
            }

            if (pattern.EndsWith("/", StringComparison.OrdinalIgnoreCase)) 
            {
                pattern = pattern.Remove(pattern.LastIndexOf('/'));
            }

            return RegexUtils.IsMatchWildcard(pattern, str);
        }

        /// <summary>
        /// stringComparison is used only for the trailing-slash tests; the match itself receives
        /// just the two strings.
        /// </summary>
        public static bool IsMatchWildcard(string pattern, string str, StringComparison stringComparison)
        {
            if (pattern == null || str == null)
            {
                return false;
            }

            if (str.EndsWith("/", stringComparison)) 
            {
                str = str.Remove(str.LastIndexOf('/'));
            }

            if (pattern.EndsWith("/", stringComparison)) 
            {
                pattern = pattern.Remove(pattern.LastIndexOf('/'));
            }

            return RegexUtils.IsMatchWildcard(pattern, str);
        }

        public static string ExtractSiteCollection(string documentUrl)
        {
            // A null or malformed URL makes the Uri constructor throw.
            var uri = new Uri(documentUrl);
            if (uri.Segments.Length > 3 && string.Equals(uri.Segments[1], "sites/", StringComparison.OrdinalIgnoreCase))
            {
                var subUrl = string.Join("", uri.Segments.Skip(3).ToArray());
                return documentUrl.Remove(documentUrl.Length - subUrl.Length).TrimEnd('/');
            }

            return documentUrl.Remove(documentUrl.Length - uri.AbsolutePath.Length).TrimEnd('/');
        }

        #endregion
    }
}
