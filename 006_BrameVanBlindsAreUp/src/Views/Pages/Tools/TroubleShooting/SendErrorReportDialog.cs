/*
 * A dialog that offers two ways to send trouble-shooting data: an email with the data attached, or
 * an upload by HTTP POST. ShowAsync resets the choice, refreshes the web card, waits for the
 * dialog to close, then runs the chosen report. Clicking a card records the option and closes the
 * dialog through SelectOkAndClose. Both report paths first have TroubleShooter write all its text
 * to a temp file. The web path checks the network, shows a progress dialog and reuses one
 * HttpClient across calls. It then shows the server's reply or an error message.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using XLib;
using XLib.Drawing;
using XLib.Services;
using XLib.Services.Email;
using XLib.Views;

using BrameVan.BlindsAreUp.Models.TroubleShooting;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.TroubleShooting
{
    public class SendErrorReportDialog
    {
        //---------------------------------------------------------------------
        public SendErrorReportDialog()
        {
            _dlg = new XDialogBox();
            _dlg.Caption = "Send Error Report";
            // With no buttons, the cards are the only way to pick an option; closing the dialog
            // any other way leaves the option at None.
            _dlg.Buttons = XMessageBoxButtons.None;
            _dlg.DialogView = CreateDialogView();
        }

        //---------------------------------------------------------------------
        public async Task ShowAsync()
        {
            // Reset on each show, so closing without choosing does not repeat the previous report.
            SelectedReportingOption = ReportingOption.None;
            // Refreshed on each show, since error logs may have appeared after the dialog was
            // constructed.
            UpdateWebSubmissionCard();
            await _dlg.ShowAsync();
            await Task.Delay(100);

            // Runs after the dialog has closed, reading the option that OnSelectOption recorded.
            if (SelectedReportingOption == ReportingOption.Email)
            {
                await DoReportViaEmail();
            }
            else if (SelectedReportingOption == ReportingOption.Web)
            {
                await DoReportViaWeb();
            }
        }

        //---------------------------------------------------------------------
        private XView CreateDialogView()
        {
            XTextView txtMessage = new XTextView(
                "Help improve this app by reporting the details of any issues to the developer. Thank you!");
            txtMessage.MarginsAll = 12;
            txtMessage.FontSize *= 0.9f;

            _cardReportViaEmail = new XTextPanel();
            _cardReportViaEmail.Title = "Email";
            _cardReportViaEmail.Text = "Creates a ready-to-send email with all the trouble-shooting information attached.\n" +
                                       "Allows you to add additional information about the issue you're experiencing.";
            _cardReportViaEmail.ShowRightArrow = true;
            // Posting to the UI thread runs the selection and dialog close after the click handler
            // has returned.
            _cardReportViaEmail.ClickAction = () => XObject.PostToUIThread(() => OnSelectOption(ReportingOption.Email));

            _cardReportViaWeb = new XTextPanel();
            _cardReportViaWeb.Title = "Anonymous Web Submission";
            _cardReportViaWeb.Text = "Sends the trouble-shooting information to the errorreports.example website securely and anonymously.\n" +
                                     "No personal information will be sent.";
            _cardReportViaWeb.ShowRightArrow = true;
            _cardReportViaWeb.ClickAction = () => XObject.PostToUIThread(() => OnSelectOption(ReportingOption.Web));

            // Must follow the creation of _cardReportViaWeb, since it sets that card's fields.
            UpdateWebSubmissionCard();

            XLinearLayoutView stackview = new XLinearLayoutView();
            stackview.VerticalScrolling = true;
            stackview.Add(txtMessage);
            stackview.Add(_cardReportViaEmail);
            stackview.Add(_cardReportViaWeb);

            return stackview;
        }

        //---------------------------------------------------------------------
        private void UpdateWebSubmissionCard()
        {
            // Only the web card depends on error log data; the email card is always enabled.
            if (TroubleShooter.HasErrorLogData)
            {
                _cardReportViaWeb.SubTitle = "";
                _cardReportViaWeb.Enabled = true;
            }
            else
            {
                _cardReportViaWeb.SubTitle = "(Unavailable - no Error Logs to send)";
                _cardReportViaWeb.Enabled = false;
            }
        }

        //---------------------------------------------------------------------
        private async void OnSelectOption(ReportingOption reportingOption)
        {
            SelectedReportingOption = reportingOption;
            // Closing completes the awaited _dlg.ShowAsync in ShowAsync, which then acts on
            // SelectedReportingOption.
            await _dlg?.SelectOkAndClose();
        }

        //---------------------------------------------------------------------
        public async Task DoReportViaEmail()
        {
            // A null result means no email service is registered, so the user is told and nothing
            // else happens.
            var email = XServices.Get<IEmail>();
            if (email == null)
            {
                await XMessageBox.ShowMessageAsync("Unable to initialise email system.");
                return;
            }

            try
            {
                EmailMessage emailMessage = new EmailMessage();
                emailMessage.To.Add("reports@errorreports.example");
                emailMessage.Subject = "BlindsAreUp! error report";
                emailMessage.Body = "Trouble-shooting text is attached." + "\n" +
                                    "Additional information (optional):" + "\n";

                // Saved fresh on each report, so the attachment reflects the current state.
                string tempFilepath = await TroubleShooter.SaveAllTextToTempFolder();
                EmailAttachment emailAttachment = new EmailAttachment(tempFilepath);
                emailMessage.Attachments.Add(emailAttachment);
                await Email.Default.ComposeAsync(emailMessage);
            }
            catch (Exception ex)
            {
                // Failures while saving the file or composing the email are only logged; the user
                // sees no message.
                XLog.Error(ex);
            }
        }

        //---------------------------------------------------------------------
        public async Task DoReportViaWeb()
        {
            // Check for Internet.
            if (!XPlatform.IsNetworkAvailable())
            {
                // The message box is not awaited, so the method returns while it is still showing.
                XMessageBox.ShowMessage("Please connect to the Internet first.", "Network Unavailable");
                return;
            }

            // Set on every path through the try and catch below, then shown at the end when
            // non-null.
            string resultMessage = null;
            try
            {
                using XProgressDialogBox progressDialog = new XProgressDialogBox("Web Submission", "Preparing...", true);
                await Task.Delay(500);

                // Set up the HTTP Client
                if (_httpClient == null)
                {
                    _httpClient = new HttpClient(new SocketsHttpHandler()
                    {
                        // ignore DNS update issue
                        PooledConnectionLifetime = TimeSpan.FromMinutes(10)
                    })
                    {
                        BaseAddress = new Uri("https://errorreports.example")
                    };
                }

                string tempFilepath = await TroubleShooter.SaveAllTextToTempFolder();

                // The form, file stream and stream content are disposed together at the end of the
                // try block, after the POST completes.
                using var form = new MultipartFormDataContent();
                await using var stream = File.OpenRead(tempFilepath);
                using var fileContent = new StreamContent(stream);    
                fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
                form.Add(fileContent, "file", Path.GetFileName("ErrorReport.txt"));

                progressDialog.Text = "Submitting...";
                await Task.Delay(500);

                // The relative path is resolved against the client's BaseAddress.
                var response = await _httpClient.PostAsync("error_report.php", form);

                // Only 200 counts as success; for example, a 404 gives "Submission failed with
                // error 404:" followed by the quoted reason phrase.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    resultMessage = await response.Content?.ReadAsStringAsync();
                }
                else
                {
                    resultMessage = $"Submission failed with error {(int)response.StatusCode}:\n\"{response.ReasonPhrase}\"";
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                resultMessage = "Submission failed with error:\n" + ex.Message;
            }

            await Task.Delay(100);

            if (resultMessage != null)
            {
                // Show the message, trimming any error response tags.
                int tagStart = resultMessage.IndexOf('<');
                // A '<' at index 0 is not trimmed, so such a reply is shown whole; a reply such as
                // "Thanks<br>…" is cut to "Thanks".
                if (tagStart > 0)
                {
                    resultMessage = resultMessage.Substring(0, tagStart);
                }
                await XMessageBox.ShowMessageAsync(resultMessage, "Submission Result", XMessageBoxButtons.Ok);
            }
        }

        //---------------------------------------------------------------------
        private XDialogBox _dlg;

        private XTextPanel _cardReportViaEmail;
        private XTextPanel _cardReportViaWeb;

        //---------------------
        private enum ReportingOption
        {
            None,
            Email,
            Web,
        }
        /// <summary>
        /// Set by a card click and read in ShowAsync after the dialog closes.
        /// </summary>
        private ReportingOption SelectedReportingOption;

        //---------------------
        private HttpClient _httpClient;
    }
}
