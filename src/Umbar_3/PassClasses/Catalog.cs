/*
 * Holds one catalog entry as a plain property bag with no logic. Nothing here validates or fills
 * it, so unset reference properties stay null, the bools stay false and rating stays zero.
 */
namespace Umbar_3.PassClasses
{
    public partial class NSD_Classes
    {
        public class Catalog
        {
            public class Root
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
        }
    }
}
