using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Octopus.Shared.Contracts
{
    /// <summary>
    /// Replaces #{Name} in each value by that variable's evaluated value. A reference to an
    /// unknown variable, or one that refers back to itself, stays as written.
    /// </summary>
    public class VariableEvaluator
    {
        static readonly Regex Reference = new Regex(@"#\{([^}]+)\}");

        public void Evaluate(VariableDictionary variables)
        {
            foreach (var variable in variables.AsList())
                variables.Set(variable.Name, Evaluate(variables, variable.Value, new HashSet<string> { variable.Name.ToLowerInvariant() }));
        }

        static string Evaluate(VariableDictionary variables, string value, HashSet<string> evaluating)
        {
            if (value == null) return null;
            return Reference.Replace(value, match =>
            {
                var name = match.Groups[1].Value.Trim();
                var referenced = variables.Get(name);
                if (referenced == null || !evaluating.Add(name.ToLowerInvariant()))
                    return match.Value;
                var result = Evaluate(variables, referenced, evaluating);
                evaluating.Remove(name.ToLowerInvariant());
                return result;
            });
        }
    }
}
