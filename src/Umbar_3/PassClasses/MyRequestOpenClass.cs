/*
 * Models a request's solution, its rich-text description and a chain from staticGroups to mainView
 * to attrs of uuid/value pairs. Reaching any value means walking three levels, and each level may
 * be null.
 */
using System.Collections.Generic;

namespace Umbar_3.PassClasses
{
    public partial class NSD_Classes
    {
        public class MyRequestOpenClass
        {
            public class Attr
            {
                public string uuid { get; set; }
                /// <summary>
                /// This is typed object, so its runtime type must be checked before it is used.
                /// </summary>
                public object value { get; set; }
            }

            public class MainView
            {
                public List<Attr> attrs { get; set; }
            }
            
            public class StaticGroups
            {
                public List<MainView> mainView { get; set; }
            }

            public class Root
            {
                public string solution { get; set; }
                public string descriptioninrtf { get; set; }
                public StaticGroups staticGroups { get; set; }
            }
        }
    }
}
