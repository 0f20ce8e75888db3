using HtmlAgilityPack;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Umbar_3.Classes;
using Umbar_3.Windows;

namespace Umbar_3.Pages
{
    /// <summary>
    /// Shape of a new support request; Organization and area types are declared elsewhere.
    /// </summary>
    public class CreateRequestClass
    {
        public string Description { get; set; }
        public List<AttachmentsClass> Attachments { get; set; }
        public CreateRequestPage.RequestOrganizationsClass Organization { get; set; }
        public AreaTypeRequest area { get; set; }
    }
    /// <summary>
    /// One attached file; the units of size are not fixed here.
    /// </summary>
    public class AttachmentsClass
    {
        public string name { get; set; }
        public string path { get; set; }

        public double size { get; set; }
    }
}
