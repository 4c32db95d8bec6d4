/*
 * Exports user backups to a CSV file the user picks in a save dialog. Each user becomes one record
 * whose six fields follow the column order of HEADER, and the finished CsvFile is passed to
 * CsvWriter together with the stream of the chosen file. If the dialog is cancelled, nothing is
 * built or written.
 */
using HandPunchServiceManager.Model;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace HandPunchServiceManager.CSV
{
    public class CsvWorker
    {
        public const string HEADER = "User ID,Name,Access Level,Hand Template,Threshold,Time Zone";

        public void Export(IEnumerable<UserBackup> users)
        {
            // Null or empty input throws before any dialog appears, so the user is never asked for
            // a file name that would get no rows.
            if (users == null || users.Count() == 0)
                throw new System.Exception("There are no users to export");
            var saveDialog = new SaveFileDialog();
            saveDialog.DefaultExt = "csv";
            saveDialog.Filter = "CSV Files (*.csv)|*.csv|All files (*.*)|*.*";
            saveDialog.FilterIndex = 1;

            // Call the ShowDialog method to show the dialog box.
            bool? userClickedOK = saveDialog.ShowDialog();

            // Process input if the user clicked OK.
            if (userClickedOK == true)
            {
                CsvFile file = new CsvFile();
                file.Headers.AddRange(HEADER.Split(','));

                foreach (var user in users)
                {
                    CsvRecord rec = new CsvRecord();
                    rec.Fields.Add(user.UserID.ToString());
                    // A null name is written as an empty field; the other fields are taken as the
                    // values convert.
                    rec.Fields.Add(user.UserName ?? "");
                    rec.Fields.Add(user.Privilege.ToString());
                    rec.Fields.Add(user.Template);
                    rec.Fields.Add(user.Threshold.ToString());
                    rec.Fields.Add(user.TimeZone.ToString());
                    file.Records.Add(rec);
                }
                using (CsvWriter cw = new CsvWriter())
                {
                    // ASCII encoding turns any non-ASCII character in a name or template into a
                    // question mark.
                    cw.WriteCsv(file, saveDialog.OpenFile(), Encoding.ASCII);
                }
            }
        }
    }
}
