// Stand-in for WMI (System.Management) on this host, where Mono's own throws
// NotImplementedException. It answers "SELECT * FROM <class>" from the folder named by the
// WMI_DATA variable: file <class>.txt, one instance a line, Property=Value pairs separated by
// tabs. Delete() removes that instance's line from the file.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public List<ManagementObject> Get()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            string folder = Environment.GetEnvironmentVariable("WMI_DATA");
            string[] words = queryString.Trim().Split(' ');
            if (folder != null)
            {
                string file = Path.Combine(folder, words[words.Length - 1] + ".txt");
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        if (line.Trim().Length > 0) instances.Add(new ManagementObject(file, line));
                    }
                }
            }
            return instances;
        }
    }

    public class PropertyData
    {
        public object Value;
    }

    public class ManagementObject
    {
        private string file;
        private string line;
        public Dictionary<string, PropertyData> Properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public ManagementObject(string file, string line)
        {
            this.file = file;
            this.line = line;
            foreach (string pair in line.Split('\t'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) Properties[pair.Substring(0, eq).Trim()] = new PropertyData { Value = pair.Substring(eq + 1) };
            }
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public void Delete()
        {
            List<string> lines = new List<string>(File.ReadAllLines(file));
            lines.Remove(line);
            File.WriteAllLines(file, lines.ToArray());
        }
    }
}
