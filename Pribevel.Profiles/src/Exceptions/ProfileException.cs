/*
 * Exception thrown when no profile is found for a user and default profiles are not created.
 */
using System;

namespace Pribevel.Profiles.Exceptions
{
    public class ProfileException : Exception
    {
        public ProfileException() { }

        public ProfileException(string message)
            : base(message)
        { }
    }
}
