// Stand-in for the DevExpress data library (namespace DevExpress.Data.Filtering), which no package
// registry here serves. The program imports this namespace but calls nothing in it; this type
// only makes the namespace exist.
namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Marks the namespace; the program uses nothing from it.
    /// </summary>
    internal static class FilteringNamespace
    {
    }
}
