using System;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;

namespace Ellavan.SQLA.Library.SQLSnapshot.Common
{
    /// <summary>
    /// Класс описывает события ошибки агрегатора
    /// </summary>
    public class CollectErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Ошибка
        /// </summary>
        public Exception Error
        {
            // Both values are plain fields with no check; either one may be null if the sender did
            // not set it.
            get { return error; }
            set { error = value; }
        }

        /// <summary>
        /// Описание
        /// </summary>
        public string Message
        {
            // The message is separate from Error, so a handler may get text without an exception,
            // or the other way round.
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Ошибка
        /// </summary>
        private Exception error;

        /// <summary>
        /// Описание
        /// </summary>
        private string message;
    }
}
