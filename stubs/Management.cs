// Stand-in for WMI (System.Management), which Mono lacks. Win32_ComputerSystemProduct has one
// instance, whose UUID is this machine's id from /etc/machine-id; no other class or object is found.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class ManagementObject : IDisposable
    {
        private readonly string path;

        public ManagementObject(string path)
        {
            this.path = path;
            Properties = new Dictionary<string, PropertyData>();
        }

        public Dictionary<string, PropertyData> Properties { get; private set; }

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException here, where System.Management
            // throws ManagementException.
            get { return Properties[propertyName].Value; }
        }

        public void Get()
        {
            // A missing object throws InvalidOperationException here, where System.Management
            // throws ManagementException.
            if (Properties.Count == 0)
                throw new InvalidOperationException("Not found: " + path);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string className)
        {
            this.className = className;
        }

        public List<ManagementObject> GetInstances()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            if (className == "Win32_ComputerSystemProduct")
            {
                ManagementObject product = new ManagementObject(className);
                product.Properties["UUID"] = new PropertyData { Value = Guid.Parse(File.ReadAllText("/etc/machine-id").Trim()).ToString().ToUpper() };
                instances.Add(product);
            }
            return instances;
        }
    }
}
