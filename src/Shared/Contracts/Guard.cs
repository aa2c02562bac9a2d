/*
 * Throws ArgumentNullException with the given parameter name when the argument is null, and
 * returns otherwise.
 */
using System;

namespace Octopus.Shared.Contracts
{
    public static class Guard
    {
        public static void ArgumentNotNull(object argument, string name)
        {
            if (argument == null)
                throw new ArgumentNullException(name);
        }
    }
}
