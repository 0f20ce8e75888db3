/*
 * Keeps a list of personal notes in a static collection shared by all instances of the page. The
 * collection is loaded once from notes.json in the roaming folder and saved back whole after
 * changes. Every property change on a note raises PropertyChanged and then queues a save on the
 * dispatcher, so edits made through bindings are written without an explicit call; removing a note
 * calls the save itself. New notes get ascending ids, and a right-click menu sets a note's
 * priority from the enum.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Umbar_3.Classes;
using Umbar_3.Windows;

namespace Umbar_3.Pages
{
    /// <summary>
    /// Логика взаимодействия для MyNotesPage.xaml
    /// </summary>
    public partial class MyNotesPage : Page
    {
        /// <summary>
        /// Static so it survives page recreation; ReadCollection and LoadNotes fill it only while
        /// it is null.
        /// </summary>
        public static ObservableCollection<MyNotesClass> MyNotesCollection;
        private static string JsonName = "notes.json";
        /// <summary>
        /// A note bound in the page; its setters notify only on a real change, and each
        /// notification also saves the whole collection.
        /// </summary>
        public class MyNotesClass : INotifyPropertyChanged
        {
            private int _id { get; set; }
            public int id
            {
                get
                {
                    return _id;
                }
                set
                {
                    if (value != _id)
                    {
                        _id = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            private string _text;
            public string text
            {
                get
                {
                    return _text;
                }
                set
                {
                    if (value != _text)
                    {
                        _text = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            private PriorityNoteType _priority;
            public PriorityNoteType priority
            {
                get
                {
                    return _priority;
                }
                set
                {
                    if (value != _priority)
                    {
                        _priority = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                // Saving here writes every bound edit to disk. Setters also run during JSON
                // deserialization; their saves are queued and run after ReadCollection has
                // assigned the collection.
                SaveCollection();
            }
        }

        /// <summary>
        /// The numeric values order the priorities; the context menu lists them from highest to
        /// lowest by these values.
        /// </summary>
        public enum PriorityNoteType
        {
            Наинизший = 0,
            Низкий = 1,
            Средний = 2,
            Высокий = 3,
            Наивысший = 4,
        }

        /// <summary>
        /// Reads before LoadNotes so the loaded notes, rather than an empty list, become the
        /// DataContext.
        /// </summary>
        public MyNotesPage()
        {
            InitializeComponent();
            ReadCollection();
            LoadNotes();
        }
        private void LoadNotes()
        {
             // A missing file leaves the collection null, so an empty one is created here.
             if(MyNotesCollection == null)
            {
                MyNotesCollection = new ObservableCollection<MyNotesClass>();
            }
             
            this.DataContext = MyNotesCollection;
        }
        public void ReadCollection()
        {
            // Reads the file only while no collection exists, so later page instances reuse the
            // one in memory.
            if (MyNotesCollection == null)
            {
                string json_path = MySettings.RoamingFolder + "\\" + JsonName;
                if (File.Exists(json_path))
                {
                    MyNotesCollection = JsonConvert.DeserializeObject<ObservableCollection<MyNotesClass>>(File.ReadAllText(json_path));
                }
                
            }
        }
        public static void SaveCollection()
        {
           // Queued on the application dispatcher; the null check runs when the write happens, not
           // when the save is queued.
           Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (MyNotesCollection == null)
                {
                    return;
                }
                System.IO.File.WriteAllText(MySettings.RoamingFolder + "\\" + JsonName, JsonConvert.SerializeObject(MyNotesCollection));
            }));
        }

        private void AddNoteButton_Click(object sender, RoutedEventArgs e)
        {
            // The new id is one more than the highest id, or 1 for an empty list: ids 1, 2 and 5
            // give 6.
            int id = 1;
            if (MyNotesCollection.Count() != 0)
            {
                var last = MyNotesCollection.OrderBy(x => x.id).Last();
                id = last.id + 1;
            }
            // The initializer's setters queue saves that run after Add, so the file includes the
            // new note.
            MyNotesCollection.Add(new MyNotesClass { id = id, text = "", priority = PriorityNoteType.Средний });
        }

        private void RemoveNoteButton_Click(object sender, RoutedEventArgs e)
        {
            MyDialogWindow.TypeAnswerMyDialog answer = DispatcherControls.ShowMyDialog("Удалить записку?", Umbar_3.Windows.MyDialogWindow.TypeMyDialog.YESNO);
            if (answer == Umbar_3.Windows.MyDialogWindow.TypeAnswerMyDialog.YES)
            {
                FrameworkElement fe = (FrameworkElement)sender;
                MyNotesClass note = fe.DataContext as MyNotesClass;
                // Removing a note changes none of its properties, so the save is called
                // explicitly.
                MyNotesCollection.Remove(note);
                SaveCollection();
            }
        }

        private void Item_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;
            MyNotesClass note = fe.DataContext as MyNotesClass;

            // A new menu is built on each right-click; the current priority is shown in bold, and
            // each item shows a circle in its priority's brush.
            var menuA = new ContextMenu();
            var itemA = new MenuItem();
            itemA.Icon = this.FindResource("Canvas_Priority") as Viewbox;
            itemA.Header = "Приоритет";
            foreach (var t in Enum.GetValues(typeof(PriorityNoteType)).OfType<PriorityNoteType>().ToList().OrderByDescending(x => x))
            {
                var itemperiod = new MenuItem { Header = t.ToString() };
                itemperiod.Click += (q, r) =>
                {
                    // Setting priority through the setter also saves the notes.
                    note.priority = t;
                };
                if (t == note.priority)
                {
                    itemperiod.FontWeight = FontWeights.Bold;
                }
                Brush brush = null;
                switch (t)
                {
                    case PriorityNoteType.Наинизший:
                        brush = this.FindResource("Lowest_Priority") as SolidColorBrush;
                        break;
                    case PriorityNoteType.Низкий:
                        brush = this.FindResource("Low_Priority") as SolidColorBrush;
                        break;
                    case PriorityNoteType.Средний:
                        brush = this.FindResource("Middle_Priority") as SolidColorBrush;
                        break;
                    case PriorityNoteType.Высокий:
                        brush = this.FindResource("High_Priority") as SolidColorBrush;
                        break;
                    case PriorityNoteType.Наивысший:
                        brush = this.FindResource("Highest_Priority") as SolidColorBrush;
                        break;
                    default:
                        break;
                }
                var ellipse = new Ellipse { Width = 16, Height = 16, Fill = brush };
                itemperiod.Icon = ellipse;

                itemA.Items.Add(itemperiod);
            }
            menuA.Items.Add(itemA);
            menuA.IsOpen = true;


        }
    }
}
