/*
 * Holds variables keyed by name, with letter case ignored, so Foo and FOO are one entry. It can be
 * read as single values, as boolean flags, as a list of new Variable objects, or as a copied
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Shared.Contracts
{
    /// <summary>
    /// Variables by name; a later variable with the same name replaces an earlier one.
    /// </summary>
    public class VariableDictionary
    {
        readonly Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public VariableDictionary(IEnumerable<Variable> variables)
        {
            foreach (var variable in variables ?? Enumerable.Empty<Variable>())
                Set(variable.Name, variable.Value);
        }

        public string Get(string name)
        {
            string value;
            // An unknown name gives null, and GetFlag then falls back to its default.
            return variables.TryGetValue(name, out value) ? value : null;
        }

        public void Set(string name, string value)
        {
            // Overwrites any existing entry. A null name makes the dictionary throw.
            variables[name] = value;
        }

        public bool GetFlag(string name, bool defaultValue)
        {
            bool value;
            // bool.TryParse accepts true or false in any letter case. For example, "yes" or a
            // missing variable gives defaultValue.
            return bool.TryParse(Get(name), out value) ? value : defaultValue;
        }

        public List<Variable> AsList()
        {
            return variables.Select(v => new Variable(v.Key, v.Value)).ToList();
        }

        public IDictionary<string, string> AsDictionary()
        {
            // Returns a copy that also ignores case, so changes made to it do not alter this
            // dictionary.
            return new Dictionary<string, string>(variables, StringComparer.OrdinalIgnoreCase);
        }
    }
}
