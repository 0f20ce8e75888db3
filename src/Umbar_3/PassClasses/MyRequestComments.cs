/*
 * Holds one comment with its author, text and attached files. File matches MyRequest.Contentfile
 * in shape but is a distinct type, so a list of one can't be assigned to a property of the other.
 */
using System.Collections.Generic;

namespace Umbar_3.PassClasses
{
    public partial class NSD_Classes
    {
        public class MyRequestComments
        {
            public class File
            {
                public string uuid { get; set; }
                public string title { get; set; }
                public string mimeType { get; set; }
            }

            public class Root
            {
                /// <summary>
                /// This is a string, unlike the double date fields on MyRequest.Root, so comparing
                /// the two needs a conversion first.
                /// </summary>
                public string creationdate { get; set; }
                public string authoruuid { get; set; }
                public object children { get; set; }
                public string authortitle { get; set; }
                public string sourceuuid { get; set; }
                public List<File> files { get; set; }
                public string text { get; set; }
                public object authorimage { get; set; }
                public string uuid { get; set; }
            }
        }
    }
}
