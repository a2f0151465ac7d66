namespace Ellavan.SQLA.Library.SQLSnapshot.Common.Details
{
    /// <summary>
    /// Класс для детееей баз данных
    /// </summary>
    public abstract class DBDetail : Detail
    {
        /// <summary>
        /// Database name
        /// </summary>
        public string db = string.Empty;
        /// <summary>
        /// Database ID
        /// </summary>
        public string database_id = string.Empty;
    }
}
