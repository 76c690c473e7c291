namespace BrareRio
{
    /// <summary>
    /// A mutable pair of values (a class, so a stored pair can be changed in place).
    /// </summary>
    public class ElbenorPair<T1, T2>
    {
        public T1 First;
        public T2 Second;

        public ElbenorPair()
        {
        }

        public ElbenorPair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }
}
