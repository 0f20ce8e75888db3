/*
 * Fetches the day types for a run of days from a given date. One GET asks the service for the
 * whole range, and the answer must hold exactly one digit per day. Each digit becomes a label
 * keyed by its date. A failed status, a wrong length, an unknown digit or any exception gives
 * null, never a partial dictionary.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Umbar_3.Classes
{
    /// <summary>
    /// The production calendar for a run of days: the service answers one digit a day
    /// (0 working, 1 day off, 2 shortened, 4 working); null on any failure.
    /// </summary>
    public class Calendar
    {
        private readonly int days;
        private readonly DateTime date;

        public Calendar(int days, DateTime date)
        {
            this.days = days;
            // Only the day part is kept, so the dictionary keys are midnight dates and the query
            // dates carry no time.
            this.date = date.Date;
        }

        public async Task<Dictionary<DateTime, string>> GetCalendar()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // The range is inclusive: days = 3 asks from date to date + 2.
                    HttpResponseMessage response = await client.GetAsync($"{MySettings.Settings.LinkCalendar}?date1={date:yyyyMMdd}&date2={date.AddDays(days - 1):yyyyMMdd}");
                    string answer = (await response.Content.ReadAsStringAsync()).Trim();
                    // Trim drops a trailing newline before the length check. With days = 3, the
                    // answer "012" passes and gives working, day off and shortened in that order.
                    if (!response.IsSuccessStatusCode || answer.Length != days)
                        return null;
                    Dictionary<DateTime, string> result = new Dictionary<DateTime, string>();
                    for (int i = 0; i < days; i++)
                    {
                        switch (answer[i])
                        {
                            case '0':
                            case '4':
                                result.Add(date.AddDays(i), "Рабочий");
                                break;
                            case '1':
                                result.Add(date.AddDays(i), "Выходной");
                                break;
                            case '2':
                                result.Add(date.AddDays(i), "Сокращённый");
                                break;
                            default:
                                return null;
                        }
                    }
                    return result;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
