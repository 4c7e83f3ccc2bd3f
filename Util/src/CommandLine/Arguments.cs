using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Util.CommandLine
{
    /// <summary>
    /// The program's command line as named parameters. A parameter starts with "-", "--" or "/";
    /// its value follows after "=" or ":", or as the next argument that is no parameter, e.g.
    /// "/DB=Byrå", "-DB:Byrå" and "--DB Byrå" all give this["DB"] = { "Byrå" }. A name given
    /// more than once collects all its values; a parameter without a value gets "true". Names are
    /// matched without regard to case.
    /// </summary>
    public class Arguments
    {
        private readonly Dictionary<string, Collection<string>> parameters =
            new Dictionary<string, Collection<string>>(StringComparer.OrdinalIgnoreCase);

        public Arguments(string[] args)
        {
            string pending = null;
            foreach (string arg in args)
            {
                string name = GetParameterName(arg);
                if (name == null)
                {
                    // A plain value belongs to the parameter before it; one with none is ignored.
                    if (pending != null)
                    {
                        Add(pending, arg.Trim('"'));
                        pending = null;
                    }
                    continue;
                }

                if (pending != null)
                    Add(pending, "true");
                pending = null;

                int separator = name.IndexOfAny(new[] { '=', ':' });
                if (separator > 0)
                    Add(name.Substring(0, separator), name.Substring(separator + 1).Trim('"'));
                else
                    pending = name;
            }
            if (pending != null)
                Add(pending, "true");
        }

        /// <summary>
        /// The values given for the parameter, or null when it was not given.
        /// </summary>
        public Collection<string> this[string parameter]
        {
            get
            {
                Collection<string> values;
                return parameters.TryGetValue(parameter, out values) ? values : null;
            }
        }

        private static string GetParameterName(string arg)
        {
            if (arg.StartsWith("--"))
                return arg.Length > 2 ? arg.Substring(2) : null;
            if ((arg.StartsWith("-") || arg.StartsWith("/")) && arg.Length > 1)
                return arg.Substring(1);
            return null;
        }

        private void Add(string name, string value)
        {
            Collection<string> values;
            if (!parameters.TryGetValue(name, out values))
            {
                values = new Collection<string>();
                parameters.Add(name, values);
            }
            values.Add(value);
        }
    }
}
