/*
 * Names the item a change or group policy object belongs to.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
    public class ConfRepItem : IConfRepItem
    {
        /// <summary>
        /// Starts as string.Empty, so the parameterless constructor yields an empty name rather
        /// than null, though the setter still accepts null.
        /// </summary>
        private string name = string.Empty;
        #region IConfRepItem Members
        public ConfRepItem()
        { }
        public ConfRepItem(string name)
        {
            Name = name;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        #endregion
    }
}
