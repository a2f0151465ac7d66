namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Родительский класс детали
    /// </summary>
    public abstract class Detail
    {
        /// <summary>
        /// Возвращает тип деталей
        /// </summary>
        public abstract DetailsType detailsType { get; }

        /// <summary>
        /// Object name
        /// </summary>
        public string name = string.Empty;

        /// <summary>
        /// Object path
        /// </summary>
        public string path = string.Empty;

        /// <summary>
        /// Server name
        /// </summary>
        public string server = string.Empty;
    }
}
