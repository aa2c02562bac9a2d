namespace Octopus.Shared.Startup
{
    /// <summary>
    /// A command named by the program's first argument; the other arguments fill its Options.
    /// </summary>
    public interface ICommand
    {
        OptionSet Options { get; }
        void Execute();
    }

    public class OptionSet : Mono.Options.OptionSet
    {
    }
}
