using System;

namespace Pribevel.Utils.Exceptions
{
	/// <summary>
	/// Exceptions thrown when no user context can be downloaded.
	/// </summary>
	[Serializable]
	public class NoUserContextException : Exception
	{
		/// <summary>
		/// The default exception message.
		/// </summary>
		const string DefaultMessage = "Could not download user context.";

		/// <summary>
		/// Initializes a new instance of the <see cref="NoUserContextException"/> class.
		/// </summary>
		public NoUserContextException()
            : base(DefaultMessage)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.NoUserContextException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
		public NoUserContextException(string message)
			: base(message)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.NoUserContextException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
		public NoUserContextException(Exception innerException)
			: base(DefaultMessage, innerException)
		{ }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.NoUserContextException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
		public NoUserContextException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}
}
