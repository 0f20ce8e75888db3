/*
 * Wraps a list of routes, each holding an id, a title and a descr typed object. The routes list
 * stays null until it is assigned, so callers need a null check before iterating.
 */
using System.Collections.Generic;

namespace Umbar_3.PassClasses
{
    public partial class NSD_Classes
    {
        public class CataloglistRoutesByService
        {
            public class Route
            {
                public string uuid { get; set; }
                public string title { get; set; }
                public object descr { get; set; }
            }

            public class Root
            {
                public List<Route> routes { get; set; }
            }
        }
    }
}
