// Stand-in for the DevExpress data-processing library (namespace DevExpress.DataProcessing), which
// no package registry here serves. The program calls only the array extension below from it.
namespace DevExpress.DataProcessing
{
    /// <summary>
    /// Array helpers the library adds.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// The position of the first element equal to the value, -1 when none is.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T value)
        {
            return System.Array.IndexOf(array, value);
        }
    }
}
