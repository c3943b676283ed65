namespace Pribevel.Utils.Models
{
    /// <summary>
    /// A range from Start to End, as given by one step of IncrementHelper. A scalar step gives
    /// Start equal to End.
    /// </summary>
    public class NumberRange<T> where T : struct
    {
        public T Start { get; }

        public T End { get; }

        public NumberRange(T start, T end)
        {
            Start = start;
            End = end;
        }
    }
}
