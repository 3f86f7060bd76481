// Stand-in for the DevExpress data-processing library (namespace DevExpress.DataProcessing), which
// no package registry here serves. The program imports this namespace but calls nothing in it;
// this type only makes the namespace exist.
namespace DevExpress.DataProcessing
{
    /// <summary>
    /// Marks the namespace; the program uses nothing from it.
    /// </summary>
    internal static class DataProcessingNamespace
    {
    }
}
