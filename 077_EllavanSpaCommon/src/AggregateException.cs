/*
 * Exception that carries a list of inner exceptions, exposed read-only, and folds their messages
 * into its own text. Every constructor ends in Init, which copies the given exceptions into a
 * private list and wraps that list. Serialization stores the list as an array under a fixed key,
 * and the serialization constructor reads it back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace Ellavan.Spa.Common
{
    [Serializable]
    public class AggregateException : Exception
    {
        public AggregateException()
        {
            this.Init();
        }

        public AggregateException(string message)
            : base(message)
        {
            this.Init();
        }

        public AggregateException(string message, Exception innerException)
            : base(message, innerException)
        {
            this.Init(innerException);
        }

        /// <summary>
        /// ToArray fixes the sequence once, so a lazily built sequence is enumerated a single time;
        /// a null sequence throws in ToArray.
        /// </summary>
        public AggregateException(string message, IEnumerable<Exception> innerExceptions)
            : base(message)
        {
            this.Init(innerExceptions.ToArray());
        }

        public AggregateException(IEnumerable<Exception> innerExceptions)
            : base(Properties.Resources.AggregateExceptionDefaultMessage)
        {
            this.Init(innerExceptions.ToArray());
        }

        public AggregateException(string message, params Exception[] innerExceptions)
            : base(message)
        {
            this.Init(innerExceptions);
        }

        protected AggregateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the array that GetObjectData writes, so both sides must use the same key.
            var innerExceptions = (Exception[])info.GetValue(InnerExceptionParameter, typeof(Exception[]));
            this.Init(innerExceptions);
        }
        public override string Message
        {
            get
            {
                var stringBuilder = new StringBuilder();

                stringBuilder.AppendLine(base.Message);
                // Each inner message goes on its own line after the base message, tagged with its
                // index: base "Failed" with inners "A" and "B" gives "Failed", " ---> [0] A", "
                // ---> [1] B".
                for (var i = 0; i < this.innerList.Count; i++)
                {
                    stringBuilder.Append(string.Format(" ---> [{0}] ", i));
                    stringBuilder.AppendLine(this.innerList[i].Message);
                }

                return stringBuilder.ToString();
            }
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            // Uses the same layout as Message, but with each inner exception's full ToString,
            // including stack traces.
            stringBuilder.AppendLine(base.ToString());
            for (var i = 0; i < this.innerList.Count; i++)
            {
                stringBuilder.Append(string.Format(" ---> [{0}] ", i));
                stringBuilder.AppendLine(this.innerList[i].ToString());
            }

            return stringBuilder.ToString();
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(InnerExceptionParameter, this.innerList.ToArray());
        }

        public ReadOnlyCollection<Exception> InnerExceptions { get; private set; }

        private void Init(params Exception[] innerExceptions)
        {
            // Copying into a new list means later changes to the caller's array do not show
            // through InnerExceptions.
            this.innerList = new List<Exception>(innerExceptions);
            this.InnerExceptions = new ReadOnlyCollection<Exception>(innerList);
        }
        private List<Exception> innerList;
        protected const string InnerExceptionParameter = "InnerExceptionParameter";
    }
}
