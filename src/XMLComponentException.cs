using System;
using System.Runtime.Serialization;

namespace CalraVia.TelveRix
{
    /// <summary>
    /// XMLComponentException
    /// </summary>
    public class XMLComponentException : ApplicationException
    {
        #region Constructor

        /// <summary>
        /// initializes a new instance of the <see cref="XMLComponentException"/> class.
        /// </summary>
        public XMLComponentException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XMLComponentException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public XMLComponentException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XMLComponentException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public XMLComponentException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XMLComponentException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected XMLComponentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

    }
}
