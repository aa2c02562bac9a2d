/*
 * Holds the build's branch name and package version as static, assignable strings.
 */
namespace Octopus.Tentacle
{
    static internal class GitVersionInformation
    {
        public static string BranchName = "master";
        public static string NuGetVersion = "5.0.13";
    }
}
