/*
 * One URL mapping: its configured keys, the target path, the shared flag and a parent mapping
 * assigned by the mapping service. An empty path turns path resolving off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Cms.Configuration;

namespace Telerik.Cms.Web
{
    public class UrlMappingInfo
    {
        protected UrlMappingInfo parent;
        protected string[] keys;
        protected string path;
        protected bool shared;
        protected bool skipPathResolving;


        public UrlMappingInfo(UrlMappingElement mappingElement)
        {
            keys = new string[] { mappingElement.Key };
            path = mappingElement.Value;
            shared = mappingElement.Shared;
            skipPathResolving = path.Length == 0;
        }

        public string[] Keys
        {
            get { return keys; }
        }

        public string Path
        {
            get { return path; }
        }

        public bool Shared
        {
            get { return shared; }
        }

        public bool SkipPathResolving
        {
            get { return skipPathResolving; }
        }

        public UrlMappingInfo Parent
        {
            get { return parent; }
            internal set { parent = value; }
        }

        /// <summary>
        /// Merges another mapping with the same path (ordinal compare) by appending its keys and
        /// OR-ing Shared, e.g. keys {k1} and {k2} for path "sales" become {k1, k2}. A different
        /// path leaves this mapping unchanged and returns false.
        /// </summary>
        protected internal virtual bool Union(UrlMappingInfo mappingInfo)
        {
            if (!mappingInfo.Path.Equals(path))
            {
                return false;
            }

            List<string> newKeys = new List<string>(keys);
            newKeys.AddRange(mappingInfo.Keys);
            keys = newKeys.ToArray();
            shared = shared || mappingInfo.Shared;

            return true;
        }
    }
}
