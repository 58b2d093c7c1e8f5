using System.Linq;
using System.Reflection;

namespace ObjectHelper
{
    public static class ObjectCloner
    {
        /// <summary>
        /// Copies the value of every readable and writable instance property of src onto dst,
        /// internal and private setters included. Indexers are left out. Values are copied as they
        /// are, so reference-type values end up shared by both objects.
        /// </summary>
        public static void CopyProperties(object src, object dst)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (var p in src.GetType().GetProperties(all).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var target = dst.GetType().GetProperty(p.Name, all);
                if (target != null && target.CanWrite && target.PropertyType.IsAssignableFrom(p.PropertyType))
                    target.SetValue(dst, p.GetValue(src));
            }
        }
    }
}
