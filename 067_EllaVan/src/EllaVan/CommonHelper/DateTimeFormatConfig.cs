namespace EllaVan.CommonHelper
{
    public static class DateTimeFormatConfig
    {
        /// <summary>
        /// The xs:dateTime form, without time zone.
        /// </summary>
        public const string XmlDateString = "yyyy-MM-ddTHH:mm:ss";
    }
}
