namespace TrackIt.Core.Utilities.Common.Interfaces
{
    /// <summary>
    /// Marks an AutoMapper profile the program registers: exported (MEF) as IAutoMappings, it is
    /// composed into the maps the data access reads query rows with.
    /// </summary>
    public interface IAutoMappings
    {
    }
}
