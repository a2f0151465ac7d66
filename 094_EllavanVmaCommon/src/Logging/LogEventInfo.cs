/*
 * Mutable description of one event: its id, level, category, MessageIndex and an ordered list of
 * string parameters that the writers edit in place.
 */
using System.Collections.Generic;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Vma.Common.Logging
{
    public class LogEventInfo
    {
        private int id;
        private LogEventLevel level;
        private Category category;
        private IList<string> parameters;
        private int mesIndex;

        /// <summary>
        /// Copies the arguments into a new list, so inserts made by the writers leave the caller's
        /// array untouched. A call with no arguments gives an empty list.
        /// </summary>
        public LogEventInfo(params string[] parameters)
        {
            SetParameters(new List<string>(parameters));
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public LogEventLevel Level
        {
            get { return level; }
            set { level = value; }
        }

        public Category Category
        {
            get { return category; }
            set { category = value; }
        }
        
        /// <summary>
        /// The reference cannot be replaced, but its contents can; EventLogWriter and its wrapper
        /// insert and overwrite entries here.
        /// </summary>
        public IList<string> Parameters
        {
            get { return parameters; }
        }

        private void SetParameters(IList<string> parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// 0 - without object and target
        /// 1 - without target
        /// 2 - without object
        /// 3 - full message
        /// </summary>
        public int MessageIndex
        {
            get { return mesIndex; }
            set { mesIndex = value; }
        }
    }
}
