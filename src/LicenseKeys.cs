using System.Collections.ObjectModel;

namespace VelneNo;

/// <summary>
/// Hashes of the sold serial codes, as LicenseManager.Hash makes them. The vendor's list is not
/// part of these files, so it holds none: offline activation refuses every code.
/// </summary>
internal static class LicenseKeys
{
    public static readonly ReadOnlyCollection<string> ValidHashes = new ReadOnlyCollection<string>(new string[0]);
}
