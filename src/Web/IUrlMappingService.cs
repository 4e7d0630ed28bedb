using System;
using Telerik.Cms.Configuration;
using System.Web;

namespace Telerik.Cms.Web
{
    /// <summary>
    /// Maps request paths to url mappings and adds or strips the mapping prefixes.
    /// </summary>
    public interface IUrlMappingService
    {
        /// <summary>
        /// Returns information about a url mapping by a given <see cref="System.String" /> path containing
        /// full URI or URI excluding the domain.
        /// </summary>
        /// <param name="path"><see cref="System.String" /> path containing full URI or URI excluding the domain.</param>
        /// <returns>Returns information about a url mapping.</returns>
        UrlMappingInfo GetMappingInfo(String path);

        /// <summary>
        /// Initializes the <see cref="IUrlMappingService" /> with the list of url mappings.
        /// </summary>
        /// <param name="mappings">Collection of <see cref="UrlMappingElement" /> instances.</param>
        void Initialize(UrlMappingElementCollection mappings);

        /// <summary>
        /// Check if a <see cref="HttpContext" />'s current request path matches a given url maping.
        /// </summary>
        /// <param name="context"><see cref="HttpContext" /> to match a url mapping for.</param>
        /// <param name="mappingInfo"><see cref="UrlMappingInfo" /> instance that needs to be checked.</param>
        /// <returns>True if <see cref="HttpContext" /> matches <see cref="UrlMappingInfo" />, false otherwise.</returns>
        Boolean CheckContextMapping(HttpContext context, UrlMappingInfo mappingInfo);

        /// <summary>
        /// Resolves a path by adding the url mapping prefixes if required.
        /// </summary>
        /// <param name="path"><see cref="String" /> path to be resolved.</param>
        /// <param name="context"><see cref="HttpContext" /> determining the context of math.</param>
        /// <returns>The resolved path.</returns>
        String ResolvePath(String path, HttpContext context);
        
        /// <summary>
        /// Unresolves a path by removing the url mapping prefixes if required.
        /// </summary>
        /// <param name="path"><see cref="String" /> path to be resolved.</param>
        /// <param name="context"><see cref="HttpContext" /> determining the context of math.</param>
        /// <returns>The unresolved path.</returns>
        String UnresolvePath(String path, HttpContext context);

        /// <summary>
        /// Attempts to get the root path for a given <see cref="HttpContext" />.
        /// </summary>
        /// <param name="context"><see cref="HttpContext" /> forwhich a root path needs to be retrieved.</param>
        /// <param name="path">The root path for a given context will be set in path.</param>
        /// <returns>True if root path is retrieved, false otherwise.</returns>
        Boolean TryGetRootPath(HttpContext context, out String path);
    }
}
