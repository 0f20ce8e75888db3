/*
 * Describes a catalog node as nested data classes with no behavior. Root carries the node's own
 * fields, a BreadCrumbs path made of one Service and a list of Category items, and a list of
 * Component children. Component has the same ten properties and types as Catalog.Root but is a
 * separate type, so moving data between the two means copying each property.
 */
using System.Collections.Generic;

namespace Umbar_3.PassClasses
{
    public partial class NSD_Classes
    {
        public class CatalogProps
        {
            public class Service
            {
                public string title { get; set; }
                public string uuid { get; set; }
            }

            public class Category
            {
                public string title { get; set; }
                public string uuid { get; set; }
            }

            public class BreadCrumbs
            {
                /// <summary>
                /// Nothing in these classes joins the categories with this separator; it is only
                /// stored text.
                /// </summary>
                public string categoriesSeparator { get; set; }
                public Service service { get; set; }
                public List<Category> categories { get; set; }
            }

            public class Component
            {
                public bool compcheck { get; set; }
                public object description { get; set; }
                public bool hascomponents { get; set; }
                public bool hasroutes { get; set; }
                public bool isnew { get; set; }
                public int rating { get; set; }
                public string routes { get; set; }
                public object servicelogo { get; set; }
                public string title { get; set; }
                public string uuid { get; set; }
            }

            public class Root
            {
                public BreadCrumbs breadCrumbs { get; set; }
                public bool compcheck { get; set; }
                public List<Component> components { get; set; }
                public object description { get; set; }
                /// <summary>
                /// The elements are typed object, so callers must test each element's runtime type
                /// before using it.
                /// </summary>
                public List<object> parents { get; set; }
                public string title { get; set; }
                public string uuid { get; set; }
            }
        }
    }
}
