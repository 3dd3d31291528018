/*
 * Maps serialized type names to CLR types for a data contract serializer. A single lazily built
 * instance loads every .dll and .exe in the probing folder and records each type marked
 * DataContract under "Namespace.Name". ResolveName turns a wire name and namespace back into that
 * type. TryResolveType writes the CLR name and namespace for any type the built-in resolver cannot
 * name, so writing and reading agree.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace VELTATIA.DRALEVO.Viewer.Service.Base
{
    public class DynamicDataContractResolver : DataContractResolver
    {
        private static ILog _log = LogManager.GetLogger(typeof(DynamicDataContractResolver));	
            
        private string _basePath;
        private XmlDictionary _dictionary = new XmlDictionary();
        /// <summary>
        /// Keyed by "Namespace.Name", e.g. type Order in namespace Shop gives "Shop.Order"; a later
        /// type with the same key replaces the earlier one.
        /// </summary>
        private Dictionary<string, Type> _mapType = new Dictionary<string, Type>();
        

        private DynamicDataContractResolver()
        {
	    	// When a private bin path is set, assemblies are searched in RelativeSearchPath
	    	// instead of the base directory.
	    	_basePath = string.IsNullOrEmpty(AppDomain.CurrentDomain.SetupInformation.PrivateBinPath) ? AppDomain.CurrentDomain.BaseDirectory : AppDomain.CurrentDomain.RelativeSearchPath;
            InitData();
        }

        /// <summary>
        /// The scan runs only on first access to Instance.
        /// </summary>
        private static readonly Lazy<DynamicDataContractResolver> _instance
            = new Lazy<DynamicDataContractResolver>(() => new DynamicDataContractResolver());

        public static DynamicDataContractResolver Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        private void InitData()
        {
            try
            {
                // A program's own types live in its .exe, so both kinds of assembly are read.
                foreach (var file in Directory.GetFiles(_basePath, "*.dll").Concat(Directory.GetFiles(_basePath, "*.exe")))
                {
                    foreach (var type in Assembly.LoadFrom(file).GetTypes())
                    {
                        if (type.IsDefined(typeof(DataContractAttribute), false))
                        {
                            // Registered under the same name and namespace that TryResolveType writes.
                            _dictionary.Add(type.Name);
                            _dictionary.Add(type.Namespace);
                            _mapType[$"{type.Namespace}.{type.Name}"] = type;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One try wraps the whole scan, so a failing file or GetTypes call skips the
                // remaining files, while types already registered stay usable.
                _log.Error("There is an error during loading types marked DataContract.", ex);
            }
        }

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            XmlDictionaryString tName;
            XmlDictionaryString tNamespace;

            // Both strings must have been added during the scan; otherwise the built-in resolver
            // handles the name.
            if (_dictionary.TryLookup(typeName, out tName) && _dictionary.TryLookup(typeNamespace, out tNamespace))
            {
                var key = $"{tNamespace.Value}.{tName.Value}";
                if (_mapType.ContainsKey(key))
                {
                    return _mapType[key];
                }
            }
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);

        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            if (!knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace))
            {
                typeName = new XmlDictionaryString(XmlDictionary.Empty, type.Name, 0);
                typeNamespace = new XmlDictionaryString(XmlDictionary.Empty, type.Namespace, 0);
            }
            // Returns true even for types without a data contract, which are then written under
            // their CLR name and namespace.
            return true;
        }
    }
}
