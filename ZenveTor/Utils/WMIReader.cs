/*
 * Runs a WMI query built from a class name, one property and an optional WHERE condition. It
 * returns the first non-null value of that property cast to T, or default(T) when no object has
 * one. The condition is inserted into the query text as given.
 */
using System.Management;

namespace ZenveTor.Utils
{
    public class WMIReader
    {
        public T ReadByWMI<T>(string wmiScope, string wmiObjName, string wmiObjProperty, string condition = null)
        {
            var query = string.IsNullOrWhiteSpace(condition) ?
                            $"Select {wmiObjProperty} FROM {wmiObjName}" :
                            $"Select {wmiObjProperty} FROM {wmiObjName} where {condition}";
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiScope, query);
            using ManagementObjectCollection collection = searcher.Get();
            T retVal = default(T);
            foreach (ManagementObject managementObj in collection)
            {
                object queryObj = managementObj[wmiObjProperty];
                // Each object is disposed right after its property is read; the value already
                // taken is kept.
                managementObj.Dispose();
                if (queryObj != null)
                {
                    // For value types this is an unboxing cast, so T must match the stored type
                    // exactly; for example, a uint property read as int throws
                    // InvalidCastException.
                    retVal = (T)queryObj;
                    break;
                }
            }
            return retVal;
        }
    }
}
