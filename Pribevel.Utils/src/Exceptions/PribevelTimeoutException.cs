using System;

namespace Pribevel.Utils.Exceptions
{
	/// <summary>
	/// Exceptions thrown when an operation times out.
	/// </summary>
	public class PribevelTimeoutException : Exception
	{
		/// <summary>
		/// The default exception message.
		/// </summary>
		const string DefaultMessage = "An operation failed because it timed out.";

		/// <summary>
		/// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelTimeoutException"/> class.
		/// </summary>
		public PribevelTimeoutException()
            : base(DefaultMessage)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelTimeoutException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
		public PribevelTimeoutException(string message)
			: base(message)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelTimeoutException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
		public PribevelTimeoutException(Exception innerException)
			: base(DefaultMessage, innerException)
		{ }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelTimeoutException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
		public PribevelTimeoutException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}
}
