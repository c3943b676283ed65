/*
 * Immutable pair of previous and new values carried by the profile manager's change events.
 */
using System;

namespace Pribevel.Profiles
{
    public class ValueChangedEventArgs<TValue> : EventArgs
    {
        public ValueChangedEventArgs(TValue oldValue, TValue newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public TValue OldValue { get; }
        public TValue NewValue { get; }
    }
}
