namespace NAMWORKLib
{
    /// <summary>
    /// The worker under its class name (the code creates it as <c>new NamWorkerClass()</c>).
    /// </summary>
    public class NamWorkerClass : NamWorker
    {
    }
}
