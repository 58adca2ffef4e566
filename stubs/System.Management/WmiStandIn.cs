// Stand-in for Windows' WMI (System.Management), which throws NotImplementedException under
// Mono. It holds only the members SerialComms calls. A "Select * from Win32_PnPEntity" query
// lists one entry per serial port link named COMn in the working directory (the socat pty
// links the start script makes), named as Windows names serial ports: "... (COMn)".
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Hashtable m_properties = new Hashtable();

        internal ManagementObject(string name)
        {
            m_properties["Name"] = name;
        }

        public object this[string propertyName]
        {
            get { return m_properties[propertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly ArrayList m_objects;

        internal ManagementObjectCollection(ArrayList objects)
        {
            m_objects = objects;
        }

        public int Count
        {
            get { return m_objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string m_query;

        public ManagementObjectSearcher(string queryString)
        {
            m_query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            ArrayList objects = new ArrayList();
            if (m_query.IndexOf("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                foreach (string path in Directory.GetFileSystemEntries(Directory.GetCurrentDirectory(), "COM*"))
                {
                    string port = Path.GetFileName(path);
                    if (Regex.IsMatch(port, "^COM[0-9]+$"))
                    {
                        objects.Add(new ManagementObject("Communications Port (" + port + ")"));
                    }
                }
            }
            return new ManagementObjectCollection(objects);
        }
    }
}
