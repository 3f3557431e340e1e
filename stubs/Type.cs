// Stand-in for COM activation by ProgID, which Mono lacks: Type.GetTypeFromProgID gives the
// stand-in class of this program that carries the ProgID, which Activator.CreateInstance creates.
using System.Linq;
using System.Runtime.InteropServices;

namespace RdpSecurityManager
{
    class Type
    {
        private System.Type type;

        public static Type GetTypeFromProgID(string progID)
        {
            return new Type { type = typeof(Type).Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(a => a.Value == progID)) };
        }

        public static implicit operator System.Type(Type type)
        {
            return type.type;
        }
    }
}
