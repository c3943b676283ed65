using System;

namespace Pribevel.Utils.Exceptions
{
	/// <summary>
	/// Exception thrown when an operation fails because of a failure to connect to the cloud.
	/// </summary>
	[Serializable]
	public class PribevelOfflineException : Exception
	{
		/// <summary>
		/// The default exception message.
		/// </summary>
		const string DefaultMessage = "Could not connect to the cloud.";

		/// <summary>
		/// Initializes a new instance of the <see cref="PribevelOfflineException"/> class.
		/// </summary>
		public PribevelOfflineException()
            : base(DefaultMessage)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelOfflineException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
		public PribevelOfflineException(string message)
			: base(message)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelOfflineException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
		public PribevelOfflineException(Exception innerException)
			: base(DefaultMessage, innerException)
		{ }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelOfflineException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
		public PribevelOfflineException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}
}
