/*
 * Maintains a shared static observable list of employees. UpdateEmployees logs in through a OneC
 * client and downloads an XML document whose first root child holds tab-separated text.
 * FillCollection rebuilds the list from that text and carries over non-empty comments from
 * matching earlier entries. On success the list is written to a JSON file in the roaming folder.
 * ReadCollection loads that file into the list when nothing is loaded yet. Each refresh clears and
 * refills the same list instance, so any existing references to it see the new rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;

namespace Umbar_3.Classes
{
    class Employees
    {
        static string JsonName = "employees.json";
        static string link => MySettings.Settings.LinkEmployeesBase;
        /// <summary>
        /// Stays null until ReadCollection finds the cache file or FillCollection runs, so callers
        /// must check for null before using it.
        /// </summary>
        public static ObservableCollection<EmployeesClass> EmployeesCollection = null;
        /// <summary>
        /// Returns the inner text of the root element's first child node. It returns null when the
        /// XML cannot be parsed or the root has no children, and later children are ignored.
        /// </summary>
        static string GetStringFromXML(string xml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                foreach (object item in doc.DocumentElement.ChildNodes)
                {
                    return ((XmlNode)item).InnerText;
                }
            }
            catch { return null; }
            return null;
        }
        /// <summary>
        /// Returns true only when authorization succeeds, the XML and its extracted text are
        /// non-empty, and FillCollection parses them; the log and save happen only on that path.
        /// Logout runs right after the download, before parsing, and is not called when
        /// authorization fails.
        /// </summary>
        public static async Task<bool> UpdateEmployees()
        {
            OneC client = new OneC();
            if (await client.Auth(link, true) == OneC.AuthReturnCode.Success)
            {
                string xml = await client.GetEmployeesXML();
                await client.Logout();
                if (!string.IsNullOrEmpty(xml))
                {
                    string content = GetStringFromXML(xml);

                    if (!string.IsNullOrEmpty(content) && FillCollection(content))
                    {
                        Logger.Write(Logger.TypeLogs.Employees, $"Информация по сотрудникам\nуспешно обновлена из базы GARTEREN\n" +
                            $"Количество полученных сотрудников: {EmployeesCollection.Count()}");
                        Console.WriteLine($"Информация по сотрудникам\nуспешно обновлена из базы GARTEREN\n" +
                            $"Количество полученных сотрудников: {EmployeesCollection.Count()}");
                        SaveCollection();
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Loads the cached JSON only when no list is held yet, so it never overwrites data already
        /// fetched in this session. A missing file leaves the collection null.
        /// </summary>
        public static void ReadCollection()
        {
            if (EmployeesCollection == null)
            {
                string path = MySettings.RoamingFolder + @"\" + JsonName;
                if (File.Exists(path))
                {
                    EmployeesCollection = JsonConvert.DeserializeObject<ObservableCollection<EmployeesClass>>(File.ReadAllText(path));
                }
            }
        }
        /// <summary>
        /// Writes the whole list to the same path ReadCollection reads, replacing the file. A null
        /// collection writes nothing.
        /// </summary>
        public static void SaveCollection()
        {
            if (EmployeesCollection != null)
            {
                File.WriteAllText(MySettings.RoamingFolder + @"\" + JsonName, JsonConvert.SerializeObject(EmployeesCollection));
            }
        }
        /// <summary>
        /// Rebuilds the shared list in place rather than replacing it, so existing references to
        /// the collection see the new rows.
        /// </summary>
        static bool FillCollection(string content)
        {
            List<EmployeesClass> previous = null;
            try
            {
                List<EmployeesClass> withComments = null;
                if (EmployeesCollection == null)
                {
                    EmployeesCollection = new ObservableCollection<EmployeesClass>();
                }
                else
                {
                    // Only entries with a comment are kept for matching, because the parsed rows
                    // never take a comment from the downloaded text.
                    withComments = EmployeesCollection.Where(x => !string.IsNullOrEmpty(x.Comments)).ToList();
                }
                // The snapshot is taken before Clear so the catch block can restore it.
                previous = EmployeesCollection.ToList();
                EmployeesCollection.Clear();
                // Splitting on both separators handles CRLF and LF text alike, and empty entries
                // are dropped.
                foreach (var item in content.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] splitted = item.Split(new char[] { '\t' });
                    // The header row, whose first cell is "Имя", and blank lines are skipped;
                    // every other line must have at least 14 tab-separated cells or indexing
                    // throws and the catch below abandons the whole refresh.
                    if (!(splitted[0].Trim() == "Имя" || item.Trim() == ""))
                    {
                        string[] positionDepartment = null;
                        // Rows whose third cell has no slash are dropped. Otherwise the text
                        // before the slash becomes Position and the text after it becomes
                        // Department: "Engineer / Sales" gives "Engineer" and "Sales". Parts after
                        // a second slash are ignored.
                        if (splitted[2].Contains('/'))
                        {
                            positionDepartment = splitted[2].Trim().Split(new char[] { '/' });
                            Sex sex = Sex.Неизв;
                            // Any value other than the two recognised strings leaves Sex as Неизв.
                            switch (splitted[13].Trim())
                            {
                                case "Женский":
                                    sex = Sex.Жен;
                                    break;
                                case "Мужской":
                                    sex = Sex.Муж;
                                    break;
                                default:
                                    break;
                            }
                            string comments = null;
                            if (withComments != null)
                            {
                                // A previous comment carries over only when SNILS, INN, birth date
                                // and number all match the new row. If several entries match, the
                                // first one's comment is used.
                                var matches = withComments.Where(x => x.SNILS == splitted[12].Trim()
                                          && x.INN == splitted[11].Trim()
                                          && x.DateBirthDate == splitted[10].Trim()
                                          && x.Number == splitted[1].Trim());
                                if (matches.Count() > 0)
                                {
                                    string comment = matches.Select(x => x.Comments).First();
                                    if (!string.IsNullOrEmpty(comment))
                                    {
                                        comments = comment;
                                    }
                                }
                            }
                            // A row is added only when cell 3 is non-empty and cell 4 is empty; a
                            // row with cell 4 filled is skipped.
                            if (!(string.IsNullOrEmpty(splitted[3]) || !string.IsNullOrEmpty(splitted[4])))
                            {
                                // Status joins cells 5 to 8 with single spaces, so empty cells
                                // leave extra spaces: "A", "", "B", "" gives "A  B ".
                                EmployeesCollection.Add(new EmployeesClass()
                                {
                                    FIO = splitted[0].Trim(),
                                    Number = splitted[1].Trim(),
                                    Position = positionDepartment == null ? "" : positionDepartment[0].Trim(),
                                    Department = positionDepartment == null ? "" : positionDepartment[1].Trim(),
                                    DateReceipt = splitted[3].Trim(),
                                    Status = splitted[5].Trim() + " " + splitted[6].Trim() + " " + splitted[7].Trim() + " " + splitted[8].Trim(),
                                    MobilePhone = splitted[9].Trim(),
                                    DateBirthDate = splitted[10].Trim(),
                                    INN = splitted[11].Trim(),
                                    SNILS = splitted[12].Trim(),
                                    Sex = sex,
                                    Comments = comments
                                });
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                // An exception here puts back the rows held before the refresh, and
                // UpdateEmployees reports a failure without saving.
                Console.WriteLine(exc.ToString());
                Logger.Write(Logger.TypeLogs.Employees, exc.ToString());
                EmployeesCollection.Clear();
                previous?.ForEach(EmployeesCollection.Add);
                return false;
            }
        }

        public class EmployeesClass
        {
            public string FIO { get; set; }
            public string Number { get; set; }
            public string Position { get; set; }
            public string Department { get; set; }
            public string DateReceipt { get; set; }
            public string Status { get; set; }
            public string MobilePhone { get; set; }
            public string DateBirthDate { get; set; }
            public string INN { get; set; }
            public string SNILS { get; set; }
            public Sex Sex { get; set; }
            public string Comments { get; set; }
            /// <summary>
            /// True when the birth date parses under the current culture and its month and day
            /// equal today's local date. The year is ignored, so a 29 February date is true only in
            /// leap years, and an empty or unparseable value gives false.
            /// </summary>
            public bool IsBirthDay
            {
                get
                {
                    if (DateTime.TryParse(DateBirthDate, out DateTime d))
                    {
                        if (d.Month == DateTime.Now.Month && d.Day == DateTime.Now.Day)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

        }
        /// <summary>
        /// Неизв is the enum's default value and is the one assigned for unrecognised sex cells.
        /// </summary>
        public enum Sex
        {
            Неизв,
            Муж,
            Жен
        }
    }
}
