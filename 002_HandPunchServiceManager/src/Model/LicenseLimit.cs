/*
 * Keeps a license's user limit and a limit date, and reads or writes them as a text record of the
 * form "date| limit". The internal string constructor parses such a record into DateLimit and
 * Limit. The two public constructors start from DateTime.MinValue with a given limit or zero. The
 * date checks compare DateLimit plus a grace period against today's date, and GetLastLoad_New
 * writes a new record from a given date and the current Limit.
 */
using System;
using System.Globalization;

namespace HandPunchServiceManager.Model
{
    public class LicenseLimit
    {
        private const string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm";
        private readonly CultureInfo _CultureInfo = new CultureInfo("en-US");
        internal int Limit { get; private set; }
        internal DateTime DateLimit { get; private set; }
        internal string LastLoad { get; private set; }

        internal LicenseLimit(string lastLoad)
        {
            LastLoad = lastLoad;
            SetValues(lastLoad);
        }

        public LicenseLimit(int licenseLimit)
        {
            DateLimit = DateTime.MinValue;
            Limit = licenseLimit;
        }

        public LicenseLimit()
        {
            DateLimit = DateTime.MinValue;
            Limit = 0;
        }

        internal bool CheckLicenseLimitToDate14days()
        {
            // Adding 15 days and comparing with >= means the check still passes when DateLimit was
            // exactly 15 days ago, and fails from day 16 on.
            var dateLicenseDateLimit = DateLimit.AddDays(15).Date;
            var today = DateTime.Now.Date;

            return dateLicenseDateLimit >= today;
        }

        internal bool CheckLicenseLimitToDate7days()
        {
            // Same rule as the 14-day check with 8 days, so a DateLimit 8 days ago still passes.
            var dateLicenseDateLimit = DateLimit.AddDays(8).Date;
            var today = DateTime.Now.Date;

            return dateLicenseDateLimit >= today;
        }

        internal bool CheckLicenseLimitToLimitForApplicationLaunch(int currentLimit)
            => currentLimit <= Limit;

        internal void SetLimit(int limit)
        {
            Limit = limit;
        }

        internal string GetLastLoad_New(DateTime date)
        {
            var dateFormatCultureEnUS = GetDateToFormatCultureEnUs(date);

            // Produces "yyyy-MM-dd HH:mm| limit" with a space after the bar; SetValues can read
            // this back, because int.TryParse accepts the leading space.
            return $"{dateFormatCultureEnUS}| {Limit}";
        }

        private string GetDateToFormatCultureEnUs(DateTime date)
            => date.ToString(DATE_TIME_FORMAT, _CultureInfo);

        private void SetValues(string lastLoad)
        {
            // A null, empty or whitespace record is rejected outright rather than leaving default
            // values.
            if (string.IsNullOrWhiteSpace(lastLoad))
                throw new Exception("Variables LastLoad null or empty value");

            // RemoveEmptyEntries drops empty pieces, so an input like "|5" yields the single
            // element "5", which is then read as the date part, and no limit is read.
            var infoLastLoad = lastLoad.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // The parse result is ignored, so an unreadable date leaves DateLimit at
            // DateTime.MinValue, and both date checks then return false.
            DateTime.TryParse(infoLastLoad[0], _CultureInfo, DateTimeStyles.None, out var dateLimit);
            DateLimit = dateLimit;

            // A missing or non-numeric second part leaves Limit at its default of 0.
            if (infoLastLoad.Length > 1 && int.TryParse(infoLastLoad[1], out var limit))
                Limit = limit;
        }
    }
}
