using System;

namespace Pribevel.Utils.Exceptions
{
	/// <summary>
	/// Occurs when trying to use an image that is not cached.
	/// </summary>
	public class PribevelImageNotFoundException : Exception
	{
		/// <summary>
		/// The default exception message.
		/// </summary>
		const string DefaultMessage = "Image not found.";

		/// <summary>
		/// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelImageNotFoundException"/> class.
		/// </summary>
		public PribevelImageNotFoundException()
            : base(DefaultMessage)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelImageNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
		public PribevelImageNotFoundException(string message)
			: base(message)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelImageNotFoundException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
		public PribevelImageNotFoundException(Exception innerException)
			: base(DefaultMessage, innerException)
		{ }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pribevel.Utils.Exceptions.PribevelImageNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
		public PribevelImageNotFoundException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}
}
