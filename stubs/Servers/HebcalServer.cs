// Stand-in for hebcal.com's date converter (https://www.hebcal.com/converter/?cfg=json&gy=..&gm=..&gd=..&g2h=1),
// a small working replacement on 127.0.0.1: the Hebrew date is computed with System.Globalization.HebrewCalendar
// and answered as hebcal's JSON (gy, gm, gd, afterSunset, hy, hm with hebcal's month names, hd).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Newtonsoft.Json;

namespace Servers
{
    public sealed class HebcalServer : LocalServer
    {
        /// <summary>The outside host this server stands in for (map it with GameHostMap.Add(Host, Address)).</summary>
        public const string Host = "www.hebcal.com";

        private static readonly string[] CommonMonths = { "Tishrei", "Cheshvan", "Kislev", "Tevet", "Sh'vat", "Adar", "Nisan", "Iyyar", "Sivan", "Tamuz", "Av", "Elul" };
        private static readonly string[] LeapMonths = { "Tishrei", "Cheshvan", "Kislev", "Tevet", "Sh'vat", "Adar I", "Adar II", "Nisan", "Iyyar", "Sivan", "Tamuz", "Av", "Elul" };

        private HebcalServer() { }

        public static HebcalServer Start() => new HebcalServer();

        internal override Reply Answer(ReceivedRequest request)
        {
            var query = HttpUtility.ParseQueryString(request.Query);
            if (request.Path != "converter") return Reply.Json("{\"error\":\"Not Found\"}", 404);
            if (query["cfg"] != "json" || query["g2h"] != "1") return Reply.Json("{\"error\":\"only cfg=json with g2h=1 is served\"}", 400);
            if (!int.TryParse(query["gy"], out int gy) || !int.TryParse(query["gm"], out int gm) || !int.TryParse(query["gd"], out int gd))
            {
                return Reply.Json("{\"error\":\"gy, gm and gd are required\"}", 400);
            }
            var calendar = new HebrewCalendar();
            DateTime date;
            try
            {
                date = new DateTime(gy, gm, gd);
                calendar.GetYear(date);
            }
            catch (ArgumentOutOfRangeException)
            {
                return Reply.Json("{\"error\":\"date out of range\"}", 400);
            }
            int hy = calendar.GetYear(date);
            int month = calendar.GetMonth(date);
            string hm = (calendar.IsLeapYear(hy) ? LeapMonths : CommonMonths)[month - 1];
            var answer = new { gy, gm, gd, afterSunset = false, hy, hm, hd = calendar.GetDayOfMonth(date), events = new string[0] };
            return Reply.Json(JsonConvert.SerializeObject(answer));
        }
    }
}
