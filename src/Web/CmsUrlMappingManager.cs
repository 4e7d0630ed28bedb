/*
 * Static entry point to the URL mapping service. The static constructor reads the url mappings
 * configuration once and creates either the host-based DomainUrlMappingService or a configured
 * custom type. It initializes that service with the mappings and sets Enabled. Every public method
 * refuses to run while mapping is off and otherwise forwards to the one shared service, so callers
 * should test Enabled first.
 */
using System;
using System.Web;
using Telerik.Cms.Configuration;
using Telerik.Utilities;

namespace Telerik.Cms.Web
{
    public class CmsUrlMappingManager
    {
        public static IUrlMappingService MappingService;

        public static readonly bool Enabled;

        static CmsUrlMappingManager()
        {
            // Mapping is on only when the section exists, holds at least one entry and its type is
            // not None.
            if (ConfigHelper.Handler.UrlMappings != null && ConfigHelper.Handler.UrlMappings.Count > 0 && ConfigHelper.Handler.UrlMappings.Type != UrlMappingTypes.None)
            {
                if (ConfigHelper.Handler.UrlMappings.Type == UrlMappingTypes.Domain)
                {
                    MappingService = new DomainUrlMappingService();
                }
                else
                {
                    // A non-Domain type needs a type name in CustomService. An empty name or a
                    // type that does not implement IUrlMappingService throws here, and because
                    // this is a static constructor the class then fails to initialize for the rest
                    // of the application domain.
                    string mappingService = ConfigHelper.Handler.UrlMappings.CustomService;
                    if (string.IsNullOrEmpty(mappingService))
                    {
                        throw new ArgumentException(Utilities.ExceptionMessages.CustomServiceEmpty);
                    }

                    Type t = TypeResolutionService.ResolveType(mappingService, true);
                    if (!typeof(IUrlMappingService).IsAssignableFrom(t))
                    {
                        throw new ArgumentException("The service must implement type " + typeof(IUrlMappingService).ToString());
                    }
                    // Activator needs a public parameterless constructor on the custom type.
                    MappingService = (IUrlMappingService)Activator.CreateInstance(t);
                }
                MappingService.Initialize(ConfigHelper.Handler.UrlMappings);
                Enabled = true;
            }
            else
            {
                Enabled = false;
            }
        }

        public static string UnresolvePath(string path, HttpContext context)
        {
            // All five forwarding methods share this guard: a disabled manager throws rather than
            // handing the path back unchanged.
            if (!Enabled)
            {
                throw new ApplicationException("The URL Mapping Service is not enabled");
            }

            return MappingService.UnresolvePath(path, context);
        }

        public static string ResolvePath(string path, HttpContext context)
        {
            if (!Enabled)
            {
                throw new ApplicationException("The URL Mapping Service is not enabled");
            }

            return MappingService.ResolvePath(path, context);
        }

        public static bool CheckContextMapping(HttpContext context, UrlMappingInfo mappingInfo)
        {
            if (!Enabled)
            {
                throw new ApplicationException("The URL Mapping Service is not enabled");
            }

            return MappingService.CheckContextMapping(context, mappingInfo);
        }

        public static UrlMappingInfo GetMappingInfo(string path)
        {
            if (!Enabled)
            {
                throw new ApplicationException("The URL Mapping Service is not enabled");
            }

            return MappingService.GetMappingInfo(path);
        }

        public static bool TryGetRootPath(HttpContext context, out string path)
        {
            if (!Enabled)
            {
                throw new ApplicationException("The URL Mapping Service is not enabled");
            }

            return MappingService.TryGetRootPath(context, out path);
        }
    }
}
