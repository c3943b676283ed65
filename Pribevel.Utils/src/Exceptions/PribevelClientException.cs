using System;

namespace Pribevel.Utils.Exceptions
{
	/// <summary>
	/// Exceptions thrown when communication with the cloud fails for an unknown reason.
	/// </summary>
	[Serializable]
	public class PribevelClientException : Exception
	{
		/// <summary>
		/// The default exception message.
		/// </summary>
		const string DefaultMessage = "An error occured communicating with the cloud.";

		/// <summary>
		/// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelClientException"/> class.
		/// </summary>
		public PribevelClientException()
            : base(DefaultMessage)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelClientException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
		public PribevelClientException(string message)
			: base(message)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelClientException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
		public PribevelClientException(Exception innerException)
			: base(DefaultMessage, innerException)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelClientException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
		public PribevelClientException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}
}
