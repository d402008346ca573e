using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NormeVex.Reflection
{
    public static class Reflection
    {
        public static List<T> LoadPlugins<T>(string folder, string searchPattern = "*plugin*.dll") where T : class
        {
	        var plugins = new List<T>();

            foreach (string file in Directory.GetFiles(folder, searchPattern))
            {
                // Load and type-enumeration errors are not caught, so one bad file stops loading
                // for all plugins.
                Type[] assemTypes = Assembly.LoadFrom(file).GetTypes();
                Type desired = typeof(T);

                foreach (Type type in assemTypes)
                {
                    // Only concrete types assignable to T are instantiated.
                    if (desired.IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        try
                        {
                            // Types without a public parameterless constructor throw here and are
                            // skipped silently.
                            var instance = Activator.CreateInstance(type) as T;

                            plugins.Add(instance);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return plugins;
        }

		public static List<MethodInfo> FindFunctions(Assembly assembly, Type[] parameters)
		{
			List<MethodInfo> matches = new List<MethodInfo>();

			Type[] types = assembly.GetTypes();
			// Types are compared by short name only, so same-named types from different namespaces
			// also match.
			List<string> paramNames = parameters.Select(x => x.Name).ToList();	// create a list of strings to represent the parameter types
			foreach (var type in types)
			{
				// For each type get the methods defined within it
				MethodInfo[] methods = type.GetMethods();
				foreach (var method in methods)
				{
					ParameterInfo[] parameterInfo = method.GetParameters();
					if (parameterInfo.Length == parameters.Length)	// are there the same number of parameters...?
					{
						if (parameterInfo.Select(x => x.ParameterType.Name).ToList().SequenceEqual(paramNames))	// Yes, so do the types match..?
						{
							matches.Add(method);	// Yes, so add the method to the list
						}
					}
				}
			}

			return matches;
		}
    }
}
