/*
 * Wraps a class loaded at run time from an assembly file and exposes its ConvertToUInt,
 * ConvertToString and GetConfigurationObject methods to COM callers through reflection. The
 * internal constructor loads the assembly, creates one instance and caches the three MethodInfo
 * handles. Each public method then forwards its arguments to a cached handle, invoked on that one
 * shared instance. Any failure while loading is rethrown as ConfigFileError naming the type, the
 * assembly and the class.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Xml;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [Guid("0852D17D-4E47-4d35-B497-2F44DD46C01F"), ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.None)]
    public class DataType : IDataType
    {
        public string Name { get; internal set; }
        public string ClassName { get; internal set; }
        public string AssemblyName { get; internal set; }

        private Object instance;
        private MethodInfo ConvertToUIntMethod;
        private MethodInfo ConvertToStringMethod;
        private MethodInfo GetConfigurationObjectMethod;

        /// <summary>
        /// The boxed result is cast directly, so the loaded method must return exactly UInt32; any
        /// other return type throws InvalidCastException here.
        /// </summary>
        public UInt32 ConvertToUInt(string value, object configObject) { return (UInt32)ConvertToUIntMethod.Invoke(instance, new object[] { value, configObject }); }
        public string ConvertToString(UInt32 value, object configObject) { return (string)ConvertToStringMethod.Invoke(instance, new object[] { value, configObject }); }
        public object GetConfigurationObject(XmlElement[] config) { return GetConfigurationObjectMethod.Invoke(instance, new object[] { config }); }

        internal DataType(string name, string className, string assemblyName, string binPath)
        {
            this.Name = name;
            this.ClassName = className;
            this.AssemblyName = assemblyName;
            try
            {
                Assembly CustomDefinitions = Assembly.LoadFile(Path.Combine(binPath, assemblyName));
                // If the class name is not found, GetType returns null, so the GetMethod calls
                // below throw and the catch reports it as ConfigFileError.
                System.Type type = CustomDefinitions.GetType(className);
                instance = CustomDefinitions.CreateInstance(className);
                ConvertToUIntMethod = type.GetMethod("ConvertToUInt");
                ConvertToStringMethod = type.GetMethod("ConvertToString");
                GetConfigurationObjectMethod = type.GetMethod("GetConfigurationObject");
            }
            catch (Exception ex)
            {
                throw new ConfigFileError("Unable to load type '" + name + "' from assembly '" + assemblyName + "', class '" + className + "'.", ex);
            }
        }
    }
}
