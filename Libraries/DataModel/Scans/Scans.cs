using System;

namespace DataModel.Scans
{
    /// <summary>
    /// A scan of a project, as lists show it.
    /// </summary>
    public interface IScan
    {
        string DisplayName { get; }
    }

    /// <summary>
    /// A raw scan that can be compared with another to make a change map.
    /// </summary>
    public interface IComparableScan : IScan
    {
    }

    /// <summary>
    /// The result of comparing two scans.
    /// </summary>
    public interface IChangeMap : IScan
    {
        string Name { get; }
    }

    /// <summary>
    /// What is known about a scan beside its points.
    /// </summary>
    public interface IScanMetadata
    {
        DateTime CreationTime { get; }
    }

    /// <summary>
    /// A scan the user can pick from a list, such as an align scan.
    /// </summary>
    public interface ISelectableScan : IScan
    {
        IScanMetadata Metadata { get; }
    }
}
