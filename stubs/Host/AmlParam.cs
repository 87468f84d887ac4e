// Stand-in for the automation host: a step's parameters as the plug-in reads them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoMate.Plugins.Runtime
{
    /// <summary>
    /// A step's parameters by name (any case) and the objects of its child elements.
    /// </summary>
    public class AmlParam
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<object> objects = new List<object>();

        public AmlParam(IDictionary<string, string> values, IEnumerable<object> objects)
        {
            foreach (var value in values)
            {
                this.values[value.Key] = value.Value;
            }
            this.objects.AddRange(objects);
        }

        /// <summary>
        /// Reads yes/no or true/false, in any case.
        /// </summary>
        public static bool ToBoolean(string text)
        {
            return text.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || (!text.Equals("no", StringComparison.OrdinalIgnoreCase) && bool.Parse(text));
        }

        public bool Has(string name)
        {
            return values.ContainsKey(name);
        }

        public string GetString(string name)
        {
            return GetString(name, true);
        }

        public string GetString(string name, bool required)
        {
            string value;
            if (!values.TryGetValue(name, out value) && required)
            {
                throw new ActivityException("PARAMETER_REQUIRED", "The step has no {0} parameter.", name);
            }
            return value;
        }

        public bool GetBoolean(string name)
        {
            return GetBoolean(name, false);
        }

        public bool GetBoolean(string name, bool defaultValue)
        {
            string value;
            return values.TryGetValue(name, out value) ? ToBoolean(value) : defaultValue;
        }

        public IEnumerable<T> GetObjects<T>()
        {
            return objects.OfType<T>();
        }
    }
}
