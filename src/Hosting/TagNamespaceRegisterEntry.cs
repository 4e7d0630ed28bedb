/*
 * Holds one tag registration: the tag prefix, the namespace it maps to and the assembly name, all
 * set together by the constructor.
 */
namespace Telerik.Cms.Hosting
{
    public class TagNamespaceRegisterEntry
    {
        public string AssemblyName;
        public string TagNamespace;
        public string TagPrefix;

        public TagNamespaceRegisterEntry(string tagPrefix, string tagNamespace, string assemblyName)
        {
            TagPrefix = tagPrefix;
            TagNamespace = tagNamespace;
            AssemblyName = assemblyName;
        }
    }
}
