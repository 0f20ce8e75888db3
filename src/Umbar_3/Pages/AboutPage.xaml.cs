/*
 * Code-behind for an about page that shows the application version, the weather, a ten-day
 * calendar window and an update check, plus two value converters used by its bindings. When the
 * page loads, the weather load is started without being awaited and runs alongside the calendar
 * load. The calendar buttons move a shared anchor date, current_dt, and rebuild the calendar from
 * it. The first time the greeting grid loads, it plays a greeting animation for each entry of
 * array_hello and then starts the content animations.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Umbar_3.Classes;
using Umbar_3.Classes.Updates;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static Umbar_3.Classes.Weather.WeatherClass;
using System.Windows.Data;
using System.Globalization;
using static Umbar_3.Pages.AboutPage;
using static Umbar_3.Classes.Calendar;

namespace Umbar_3.Pages
{
    /// <summary>
    /// Produces true only for a DateTime whose date part is today's local date; null, other types
    /// and other days give false. ConvertBack returns null, so the binding is one-way only.
    /// </summary>
    public class IsNowDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value != null && value.GetType() == typeof(DateTime))
            {
                DateTime dt = (DateTime)value;
                if (dt.Date == DateTime.Now.Date)
                {
                    return true;
                }
            }
            return false;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Picks an icon resource: true gives Canvas_Remove, while false or null give
    /// Canvas_Certificate. A non-null value that is not a bool throws InvalidCastException on the
    /// cast.
    /// </summary>
    public class CanvasCertificateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value != null)
            {
                if ((bool)value)
                {
                    return Application.Current.FindResource("Canvas_Remove") as Viewbox;
                }
                else
                {
                    return Application.Current.FindResource("Canvas_Certificate") as Viewbox;
                }
            }
            else
            {
                return Application.Current.FindResource("Canvas_Certificate") as Viewbox;
            }
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Логика взаимодействия для AboutPage.xaml
    /// </summary>
    public partial class AboutPage : Page
    {
        /// <summary>
        /// Anchor date for the calendar window; LoadCalendar moves it and
        /// ChangeCalendarPeriodButton_Click drives it.
        /// </summary>
        private DateTime current_dt = DateTime.Now;
        /// <summary>
        /// Grid_Loaded can fire again when the grid is loaded anew, so this flag limits the
        /// greeting animation to one run per page instance.
        /// </summary>
        private bool IsFirstLaunch = true;

        private enum PeriodCalendarType
        {
            next,
            previous,
            now
        }

        public AboutPage()
        {
            InitializeComponent();
            AboutTextBlock.DataContext = VersionDispatcher.GetVersionApplication();
            
        }

        /// <summary>
        /// Moves the anchor by the window size and asks Calendar for that window. Example: pressing
        /// next twice, then previous once, leaves the anchor 10 days after where it started; now
        /// resets it to the current time. A null result hides the calendar grid.
        /// </summary>
        private async Task LoadCalendar(PeriodCalendarType type)
        {
            int days = 10;

            switch (type)
            {
                case PeriodCalendarType.next:
                    current_dt = current_dt.AddDays(days);
                    break;
                case PeriodCalendarType.previous:
                    current_dt = current_dt.AddDays(-days);
                    break;
                case PeriodCalendarType.now:
                    current_dt = DateTime.Now;
                    break;
            }

            Classes.Calendar calendar = new(days, current_dt);
            var dict = await calendar.GetCalendar();
            if (dict == null)
            {
                CalendarGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                CalendarGrid.DataContext = dict;
                CalendarGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it and its exceptions are not returned to them. A
        /// null result hides the whole weather grid; otherwise each part of the result becomes the
        /// DataContext of its own sub-grid.
        /// </summary>
        private async void LoadWeather()
        {
            Classes.Weather weather = new("YOUR_OPENWEATHERMAP_API_KEY", 473247, "ru");
            var result =  await weather.GetWeather();
            if (result == null)
            {
                WeatherGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                MainWeatherGrid.DataContext = result.main;
                WindWeatherGrid.DataContext = result.wind;
                SysWeatherGrid.DataContext = result.sys;
                WeatherWeatherGrid.DataContext = result.weather;
                WeatherGrid.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// The button stays disabled while the check runs, which blocks parallel checks. A false
        /// result shows a message for 10 seconds and then clears it; a true result shows nothing
        /// here.
        /// </summary>
        private async void CheckUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            btn.IsEnabled = false;
            var result = await Classes.Updater.CheckUpdates();
            btn.IsEnabled = true;
            if (!result)
            {
                StatusUpdatesTextBlock.Text = "На данный момент это последняя версия";
                await Task.Delay(TimeSpan.FromSeconds(10));
                StatusUpdatesTextBlock.Text = null;
            }
        }

        /// <summary>
        /// Set by the Completed handler of the greeting storyboard; Grid_Loaded polls it to know
        /// when one play has finished.
        /// </summary>
        bool StoryBoardCompleted = false;

        /// <summary>
        /// Greeting texts, shown one after another in the greeting TextBlock.
        /// </summary>
        string[] array_hello = new string[] { "Привет", "Хорошего дня\nи настроения" };
        private async void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsFirstLaunch)
            {
                IsFirstLaunch = false;
                var sb_0 = HelloGrid.FindResource("LoadedStoryboardHello") as Storyboard;
                var sb_1 = AboutContentGrid.FindResource("LoadedStoryboardAboutPageContent") as Storyboard;
                var sb_2 = AdditionalInformationGrid.FindResource("LoadedAdditionalInformationGrid") as Storyboard;

                // Local handler attached once to sb_0.Completed; it only raises the flag that the
                // polling loops wait for.
                void action(object o, EventArgs t)
                {
                    StoryBoardCompleted = true;
                }

                sb_0.Completed += action;
                for (int i = 0; i < array_hello.Length; i++)
                {
                    HelloTextBlock.Text = array_hello[i];
                    sb_0.Begin();
                    // Polls every 100 ms instead of blocking, so the UI thread keeps rendering the
                    // animation while it waits.
                    while (!StoryBoardCompleted)
                    {
                        await Task.Delay(100);
                    }
                    StoryBoardCompleted = false;
                    if (i == array_hello.Length - 1)
                    {
                        StoryBoardCompleted = true;
                        while (!StoryBoardCompleted)
                        {
                            await Task.Delay(100);
                        }
                        // The page content and the additional information grid animate in only
                        // after the last greeting has been shown.
                        sb_1.Begin();
                        sb_2.Begin();
                    }
                    else
                    {
                        sb_0.Begin();
                    }
                }
            }

        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LoadWeather();
            await LoadCalendar(PeriodCalendarType.now);
        }

        /// <summary>
        /// The calendar grid is disabled while a load runs, so further clicks cannot move
        /// current_dt again before the current window arrives. An unknown CommandParameter loads
        /// nothing and just re-enables the grid.
        /// </summary>
        private async void ChangeCalendarPeriodButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            CalendarGrid.IsEnabled = false;
            switch (btn.CommandParameter as string)
            {
                case "next":
                    await LoadCalendar(PeriodCalendarType.next);
                    break;
                case "previous":
                    await LoadCalendar(PeriodCalendarType.previous);
                    break;
                case "now":
                    await LoadCalendar(PeriodCalendarType.now);
                    break;
            }
            CalendarGrid.IsEnabled = true;

        }
    }
}
