/*
 * Covers the Reports list. Rows come from the fake server for patient 1001, newest first, and only
 * ReportReady rows can be opened. The search box filters by test name. ServerPdf fetches the
 * report endpoint directly, so the viewer's and Share's bytes can be compared with the server's
 * byte for byte. View logs in and opens one row's report for the share tests.
 */
using System.Text;
using AlteTix.Model;
using AlteTix.Views;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.ShareFile;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;

namespace AlteTix.Tests
{
    // Lab reports, viewing and sharing the PDF.
    public class ReportTests : AppTest
    {
        ListView List => Named<ListView>("MyListView");
        List<procPatientOrderForMobileAPI_Result> Rows => List.Items.Cast<procPatientOrderForMobileAPI_Result>().ToList();
        procPatientOrderForMobileAPI_Result Row(string test) => Rows.Single(r => r.Test == test);

        // The PDF the server hands out for a report row.
        byte[] ServerPdf(procPatientOrderForMobileAPI_Result row)
        {
            using var http = new HttpClient();
            // The row's detail code and report type code form the path. Blocking on Result keeps
            // the helper synchronous.
            return http.GetByteArrayAsync($"{Server.BaseUrl}/api/Report/{row.intPatientOrderDetailCode}/{row.intReportTypeCode}").Result;
        }

        procPatientOrderForMobileAPI_Result View(string test)
        {
            LogIn();
            Tap("Reports");
            var row = Row(test);
            Click(List.CellOf(row).FindByText<Button>("View"));
            Assert.IsType<ReportView>(Screen);
            return row;
        }

        [Fact]
        public void Views_a_ready_report_as_the_servers_pdf_of_that_row()
        {
            LogIn();
            Tap("Reports");

            // Rows must follow the server's reports for this patient, newest order date first.
            // Each cell must show its date as dd/MM/yyyy.
            var expected = Server.Store.Reports.Where(r => r.intPatientCode == 1001).OrderByDescending(r => r.OrderDate);
            Assert.Equal(expected.Select(r => r.Test), Rows.Select(r => r.Test));
            foreach (var (row, report) in Rows.Zip(expected))
                Assert.NotNull(List.CellOf(row).FindByText<Label>(report.OrderDate.ToString("dd/MM/yyyy")));
            var lipid = Row("Lipid Profile");
            // A failed fetch must alert, hide the spinner and leave the viewer with no document;
            // the retry after Back must load.
            ServerFails(true);
            Click(List.CellOf(lipid).FindByText<Button>("View"));
            Assert.Equal("Something went wrong. Please try later", LastAlert.Message);
            Assert.False(Named<ActivityIndicator>("activity").IsVisible);
            Assert.Null(Named<SfPdfViewer>("web").DocumentBytes);
            ServerFails(false);
            Forms.PressBack();
            Click(List.CellOf(lipid).FindByText<Button>("View"));

            var pdf = Screen.Descendants().OfType<SfPdfViewer>().Single().DocumentBytes;
            Assert.Equal(ServerPdf(lipid), pdf);
            var text = Encoding.Latin1.GetString(pdf);
            Assert.StartsWith("%PDF-", text);
            // The report's text is matched in parentheses, the way PDF literal strings are
            // written.
            Assert.Contains("(Test: Lipid Profile)", text);
            Assert.Contains("(Report No: 70002)", text);
        }

        [Fact]
        public void Only_ready_reports_can_be_viewed_and_search_filters_by_test_name()
        {
            LogIn();
            // Here Reports is reached through the category strip on the Doctors page rather than
            // the Home tile.
            Tap("Doctors");
            var strip = Named<SfListView>("CategorieslistView");
            Assert.True(strip.Tap(strip.Items.Cast<menu>().Single(m => m.name == "Reports")));
            Forms.RunUntilIdle();
            Assert.IsType<Report>(Screen);

            foreach (var row in Rows)
            {
                var ready = row.Status == "ReportReady";
                Assert.Equal(ready, List.CellOf(row).IsEnabled);
                Assert.Equal(ready, List.CellOf(row).FindByText<Button>("View").IsVisible);
                // Tap succeeds exactly for ready rows; rows that are not ready are disabled and
                // hide their View button.
                Assert.Equal(ready, List.Tap(row));
            }
            Assert.False(List.CellOf(Row("Liver Function Tests (LFT)")).FindByText<Button>("View").Click());
            Assert.IsType<Report>(Screen);

            // LIPID finds Lipid Profile, so the filter ignores case, and the next entered text
            // leaves no row.
            Type("medicine", "LIPID");
            Assert.Equal(new[] { "Lipid Profile" }, Rows.Select(r => r.Test));
            Type("medicine", "x");
            Assert.Empty(Rows);
        }

        [Theory]
        [InlineData(PermissionStatus.Granted)]
        [InlineData(PermissionStatus.Denied)]
        public void Share_downloads_Report_pdf_only_with_storage_permission(PermissionStatus storage)
        {
            var shared = Path.Combine(CrossShareFile.Folder, "Report.pdf");
            var row = View("HbA1c");
            CrossPermissions.Current.Set(Permission.Storage, storage);

            Tap("Share");

            // When granted, Report.pdf lands in the share folder holding the server's bytes, with
            // no alert, and a later server failure alerts. When denied, the page alerts Denied and
            // writes no file.
            if (storage == PermissionStatus.Granted)
            {
                Assert.Empty(Forms.Alerts);
                Assert.Equal(shared, CrossShareFile.Current.LastSharedPath);
                Assert.Equal(ServerPdf(row), File.ReadAllBytes(shared));
                ServerFails(true);
                Tap("Share");
                Assert.Equal("Something went wrong. Please try later", LastAlert.Message);
            }
            else
            {
                Assert.Equal("Denied", LastAlert.Title);
                Assert.False(File.Exists(shared));
            }
        }
    }
}
