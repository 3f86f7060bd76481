namespace TrackIt.Core.Utilities.Common
{
    /// <summary>
    /// A closed range of values, from Start to End.
    /// </summary>
    public class Range<T>
    {
        public Range(T start, T end)
        {
            this.Start = start;
            this.End = end;
        }

        public T Start { get; }

        public T End { get; }
    }
}
