namespace Octopus.Shared.Contracts
{
    public static class SpecialVariables
    {
        public const string PrintVariables = "PrintVariables";
        public const string PrintEvaluatedVariables = "PrintEvaluatedVariables";
        public const string NoVariableTokenReplacement = "NoVariableTokenReplacement";

        /// <summary>
        /// A variable whose name holds "Password" carries a secret, and its value is never printed.
        /// </summary>
        public static bool IsSecret(string name)
        {
            return name != null && name.IndexOf("Password", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
