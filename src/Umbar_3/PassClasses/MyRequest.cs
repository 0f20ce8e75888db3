/*
 * Holds one request as a flat set of fields with no behavior. It reuses Contentfile for three
 * separate file lists and embeds comment records of type MyRequestComments.Root. The can* flags
 * are plain bools that nothing here enforces, and unset values fall back to false, zero or null.
 */
using System.Collections.Generic;

namespace Umbar_3.PassClasses
{
    public partial class NSD_Classes
    {
        public class MyRequest
        {
            public class Contentfile
            {
                public string uuid { get; set; }
                public string title { get; set; }
                public string mimeType { get; set; }
            }

            public class Root
            {
                public string sevicecompuuid { get; set; }
                public object stateBackground { get; set; }
                public string routeuuid { get; set; }
                /// <summary>
                /// This is typed double and defaults to 0, so a missing value reads the same as
                /// zero; deadlinetime below behaves the same way.
                /// </summary>
                public double registrationdate { get; set; }
                public string usernamephone { get; set; }
                public string title { get; set; }
                public string uuid { get; set; }
                public string sevicecompid { get; set; }
                public string locationtitle { get; set; }
                public string usernametitle { get; set; }
                public int number { get; set; }
                public string proccodeclose { get; set; }
                public string solution { get; set; }
                public string servicetitle { get; set; }
                public string state { get; set; }
                public string direction { get; set; }
                public bool canClose { get; set; }
                public string routetitle { get; set; }
                public string descriptioninrtf { get; set; }
                public string metaclass { get; set; }
                /// <summary>
                /// contentfiles, contfilessolut and custom_files share the Contentfile element
                /// type, so one loop or helper can read any of them. Each list is null until it is
                /// assigned.
                /// </summary>
                public List<Contentfile> contentfiles { get; set; }
                public string serviceuuid { get; set; }
                public object waitingcomment { get; set; }
                public object stateColor { get; set; }
                public string sevicecomptitle { get; set; }
                public string routeid { get; set; }
                public double deadlinetime { get; set; }
                public List<Contentfile> contfilessolut { get; set; }
                public bool canResume { get; set; }
                public string statetitle { get; set; }
                public string serviceid { get; set; }
                public string usernameemail { get; set; }
                public bool canMark { get; set; }
                public object mark { get; set; }
                public bool canCancel { get; set; }
                public List<Contentfile> custom_files { get; set; }
                /// <summary>
                /// This ties the class to MyRequestComments.Root, so changing that class's
                /// properties changes what each element here carries.
                /// </summary>
                public List<MyRequestComments.Root> CustomComments { get; set; }
            }
        }
    }
}
