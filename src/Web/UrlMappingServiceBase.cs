/*
 * Base mapping service that adds and strips a per-key virtual folder in site paths. Initialize
 * builds a forward map from key to mapping and a reverse map from path to mapping, then links
 * nested paths to their parents. UnresolvePath adds the folder for the current request's key,
 * ResolvePath removes it, and GetMappingInfo finds the mapping that owns a path. Subclasses supply
 * only GetKey, which picks the key from the request. Initialize must run before any other method.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using Telerik.Cms.Configuration;
using Telerik.Security;
using Telerik.Web;

namespace Telerik.Cms.Web
{
    public abstract class UrlMappingServiceBase : IUrlMappingService
    {
        /// <summary>
        /// Key lookups use the default case-sensitive string comparison.
        /// </summary>
        private IDictionary<string, UrlMappingInfo> map;
        private IDictionary<string, UrlMappingInfo> reverseMap;

        public UrlMappingServiceBase()
        {
        }

        protected abstract string GetKey(HttpContext context);

        public virtual void Initialize(UrlMappingElementCollection mappings)
        {
            map = new Dictionary<string, UrlMappingInfo>();
            // Sorted in descending order by PathComparer, so longer paths come before their own
            // prefixes.
            reverseMap = new SortedDictionary<string, UrlMappingInfo>(new PathComparer());
            foreach (UrlMappingElement mappingElement in mappings)
            {
                UrlMappingInfo mappingInfo = CreateMappingInfoItem(mappingElement);
                // A duplicate key makes Add throw. Entries sharing a path are merged into the
                // first mapping in the reverse map, while the forward map keeps each element's own
                // mapping.
                map.Add(mappingElement.Key, mappingInfo);

                UrlMappingInfo val = null;
                if (reverseMap.TryGetValue(mappingElement.Value, out val))
                {
                    val.Union(mappingInfo);
                }
                else
                {
                    reverseMap.Add(mappingElement.Value, mappingInfo);
                }
            }

            // A mapping gets a parent when its path is the parent's path plus "/" plus more. With
            // several ancestors the last one visited wins, which in descending order is the
            // shortest, e.g. a/b/c with a/b and a present gets a.
            foreach (UrlMappingInfo child in reverseMap.Values)
            {
                foreach (UrlMappingInfo parent in reverseMap.Values)
                {
                    if (child.Path.StartsWith(parent.Path + "/"))
                    {
                        child.Parent = parent;
                    }
                }
            }
        }

        protected virtual UrlMappingInfo CreateMappingInfoItem(UrlMappingElement mappingElement)
        {
            return new UrlMappingInfo(mappingElement);
        }

        /// <summary>
        /// Example for mapping path "sales": "~/about.aspx" gives "~/sales/about.aspx",
        /// "about.aspx" gives "sales/about.aspx", and an empty path gives the mapping's root page.
        /// Unmapped keys and empty mapping paths return the path as given.
        /// </summary>
        public virtual string UnresolvePath(string path, HttpContext context)
        {
            UrlMappingInfo mappingInfo = null;
            if (map.TryGetValue(GetKey(context), out mappingInfo))
            {
                if (mappingInfo.SkipPathResolving)
                {
                    return path;
                }

                if (path.Length == 0)
                {
                    return BuildRootPath(context, mappingInfo.Path);
                }

                string mappingPath = mappingInfo.Path + "/";
                if (path.StartsWith("~/"))
                {
                    return path.Insert(2, mappingPath);
                }

                // The application path is checked before a bare "/" so the folder is inserted
                // after it.
                if (path.StartsWith(UrlHelper.LowerApplicationPath, StringComparison.OrdinalIgnoreCase))
                {
                    return path.Insert(UrlHelper.LowerApplicationPath.Length, mappingPath);
                }

                if (path.StartsWith("/"))
                {
                    return path.Insert(1, mappingPath);
                }

                return mappingPath + path;
            }

            return path;
        }

        public virtual string ResolvePath(string path, HttpContext context)
        {
            UrlMappingInfo mappingInfo = null;
            if (map.TryGetValue(GetKey(context), out mappingInfo))
            {
                if (mappingInfo.SkipPathResolving)
                {
                    return path;
                }

                // cutIndex marks where the site-relative part starts: after "~/", after the
                // application path, after a leading "/", or at zero.
                int cutIndex = 0;
                if (path.StartsWith("~/"))
                {
                    cutIndex = 2;
                }
                else if (path.StartsWith(UrlHelper.LowerApplicationPath, StringComparison.OrdinalIgnoreCase))
                {
                    cutIndex = UrlHelper.LowerApplicationPath.Length;
                }
                else if (path.StartsWith("/"))
                {
                    cutIndex = 1;
                }

                // The prefix must end at a "/" or at the end of the path, so mapping "sales" does
                // not match "salesreport/x".
                string rest = path.Substring(cutIndex);
                if (rest.StartsWith(mappingInfo.Path, StringComparison.OrdinalIgnoreCase)
                    && (rest.Length == mappingInfo.Path.Length || rest[mappingInfo.Path.Length] == '/'))
                {
                    // Example: "~/sales/about.aspx" with mapping "sales" keeps "~/" and drops
                    // "sales/", giving "~/about.aspx". The match ignores case.
                    return path.Substring(0, cutIndex) + path.Substring(cutIndex + mappingInfo.Path.Length).TrimStart(new char[] { '/' });
                }
            }

            return path;
        }

        public virtual bool CheckContextMapping(HttpContext context, UrlMappingInfo mappingInfo)
        {
            // Compared case-insensitively, unlike the forward-map lookup.
            foreach (string key in mappingInfo.Keys)
            {
                if (GetKey(context).Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public virtual UrlMappingInfo GetMappingInfo(string path)
        {
            UrlMappingInfo mapping = null;
            if (reverseMap.TryGetValue(path, out mapping))
            {
                return mapping;
            }

            // Falls back to the first key that is a folder prefix of the path. The descending
            // order makes the longest such key win, e.g. "a/b/x" matches "a/b" before "a".
            foreach (KeyValuePair<string, UrlMappingInfo> keyPair in reverseMap)
            {
                if (path.StartsWith(keyPair.Key + "/"))
                {
                    return keyPair.Value;
                }
            }

            return null;
        }

        public virtual bool TryGetRootPath(HttpContext context, out string path)
        {
            UrlMappingInfo mappingInfo = null;
            // Fails for unmapped keys and for mappings with an empty path.
            if (map.TryGetValue(GetKey(context), out mappingInfo) && !mappingInfo.SkipPathResolving)
            {
                path = BuildRootPath(context, mappingInfo.Path);
                return true;
            }

            path = null;
            return false;
        }

        private string BuildRootPath(HttpContext context, string domainRoot)
        {
            // Example: root "sales" gives "~/sales" plus the page extension, made absolute against
            // the application path.
            return VirtualPathUtility.ToAbsolute("~/" + domainRoot + UrlHelper.PageExtension, context.Request.ApplicationPath);
        }
        private class PathComparer : IComparer<string>
        {
            #region IComparer<string> Members

            /// <summary>
            /// Reverses string.CompareTo, which is culture-sensitive, to sort in descending order.
            /// </summary>
            public int Compare(string x, string y)
            {
                return y.CompareTo(x);
            }

            #endregion
        }
    }
}
