/*
 * Gathers the file locations of assemblies so a compiler can use them as metadata references. Each
 * CollectMetadataReferences call loads every assembly the given one references and appends their
 * locations, plus the given assembly's own, to one shared list that ReferenceList exposes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public class AssemblyReferenceCollector : IAssemblyReferenceCollector
    {
        private readonly List<string> referenceList;

        public AssemblyReferenceCollector()
        {
            this.referenceList = new List<string>();
        }

        public List<string> ReferenceList => this.referenceList;

        public void CollectMetadataReferences(Assembly assembly)
        {
            AssemblyName[] referencedAssemblies = assembly.GetReferencedAssemblies();

            var assemblyLocations = new List<string>();
            foreach (AssemblyName referencedAssembly in referencedAssemblies)
            {
                var loadedAssembly = Assembly.Load(referencedAssembly);
                // This check only looks at entries from earlier calls, so locations gathered in
                // this call and the given assembly's own location are added without it.
                if(!this.referenceList.Contains(loadedAssembly.Location))
                {
                    assemblyLocations.Add(loadedAssembly.Location);
                }
            }

            // Obtain metadata for calling Assembly too
            assemblyLocations.Add(assembly.Location);

            this.referenceList.AddRange(assemblyLocations);
        }
    }
}
