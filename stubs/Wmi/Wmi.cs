/*
 * Stand-in for Windows' System.Management (WMI), which Mono does not implement; LLib's HWInfo uses
 * it when built off Windows. Only the members HWInfo calls. Instances come from the text file named
 * by the environment variable WMI_STANDIN, read on every call: one line per property,
 * "class property value" (the value is the rest of the line); a blank line, or a line of another
 * class, starts the next instance; '#' starts a comment. Associations are not kept: a
 * ManagementObjectSearcher query finds nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObject
    {
        internal string ClassName;
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>();

        // Null for a property the instance does not have.
        public object this[string propertyName] => Properties.TryGetValue(propertyName, out var value) ? value : null;
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        readonly List<ManagementObject> items;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> items)
        {
            this.items = items.ToList();
        }

        public IEnumerator<ManagementObject> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ManagementClass
    {
        readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(ReadInstances().Where(o => o.ClassName == className));
        }

        static List<ManagementObject> ReadInstances()
        {
            var result = new List<ManagementObject>();
            var path = Environment.GetEnvironmentVariable("WMI_STANDIN");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return result;
            ManagementObject current = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("#"))
                    continue;
                if (line.Length == 0)
                {
                    current = null;
                    continue;
                }
                var parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (current == null || current.ClassName != parts[0])
                {
                    current = new ManagementObject { ClassName = parts[0] };
                    result.Add(current);
                }
                if (parts.Length > 1)
                    current.Properties[parts[1]] = parts.Length > 2 ? parts[2].Trim() : "";
            }
            return result;
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(new ManagementObject[0]);
        }

        public void Dispose()
        {
        }
    }
}
