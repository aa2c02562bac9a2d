namespace Octopus
{
    /// <summary>
    /// Values mirror the version attributes in AssemblyInfo.cs; keep both in step when bumping.
    /// </summary>
    internal static class GitVersionInformation
    {
        public static string BranchName = "master";
        public static string NuGetVersion = "3.13.10";
    }
}
