/*
 * Exception type for store errors, with an optional message.
 */
using System;

namespace Pribevel.Store.Exceptions
{
    public class StoreException : Exception
    {
        public StoreException()
        {
        }

        public StoreException(string message)
            : base(message)
        {
        }
    }
}
