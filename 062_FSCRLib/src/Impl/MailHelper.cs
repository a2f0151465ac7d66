/*
 * Sends administrator emails about evaluation or commercial license expiry and unsupported builds,
 * always through Mailer.SendMailToAdmins with ReportOptions.Changes and the task and edition given
 * at construction. The older variants build HTML by joining resource strings in this order: report
 * and style headers, the formatted message, an automated-mail notice with the machine name, a
 * horizontal line, the admin footer and the closing footers. The variants ending in 2 instead fill
 * a LicenseExpiredModel and render it in memory with a transform from LicenseExpiredXsltBuilder.
 */
using System;
using System.Globalization;
using FSCRLib.Properties;
using FSCRLib.Reporting;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.TaskInfo;
using FSCRLib.TaskInfo.Version2;
using PrivaLio;
using Ellavan.Common.Reports.Email;
using Ellavan.Common.Reports.Email.Models;
using static System.String;

namespace FSCRLib.Impl
{
    public class MailHelper
    {
        private readonly CTaskInfo mTaskInfo;
        private readonly EditionType mEdition;
        public MailHelper(CTaskInfo taskInfo, EditionType edition)
        {
            mTaskInfo = taskInfo;
            mEdition = edition;
        }

        /// <summary>
        /// Unlike the other senders, this one takes no error listener and supplies its own over a
        /// new empty list.
        /// </summary>
        public void SendMailEvalFinished()
        {
			string reportText = TechnicalResources.STR_REPORT_HEADER;
			reportText += TechnicalResources.STR_REPORT_STYLES_HEADER;
			// The status text is wrapped in bold tags before it goes into the STR_ERR_FINISHED
			// format.
			reportText += Funcs.CultureFormatter(CultureInfo.CurrentCulture, Resources36.STR_ERR_FINISHED, "<B>" + Resources36.STR_EVAL_FINISHED + "</B>");
			reportText += "<BR>";
			reportText += "<BR>";
			reportText += Funcs.CurrentCultureFormatter(Resources36.ThisIsAnAutomat, Funcs.MachineName); // "This is an automated email."
			reportText += "<BR>";
			reportText += "<BR>";
            reportText += TechnicalResources36.HorizonatalLine;
            reportText += "<BR>";
			reportText += Funcs.Formatter(Resources36.STR_MAIL_BODY_ADMIN_FOOTER);
			reportText += TechnicalResources.STR_REPORT_STYLES_FOOTER;
			reportText += TechnicalResources.STR_REPORT_FOOTER;

			Mailer sender = new Mailer(mTaskInfo, mEdition, reportText);
            ErrorsToList3 iel = new ErrorsToList3(new System.Collections.Generic.List<Error>());
            sender.SendMailToAdmins(ReportOptions.Changes, iel);
        }

        /// <summary>
        /// Uses the metadata just as CreateMetaData returns it and leaves the license evaluation
        /// flag untouched.
        /// </summary>
        public void SendMailEvalFinished2(IErrorListener iel)
        {
            LicenseExpiredModel model = new LicenseExpiredModel();
            model.Metadata = HtmlReport3.CreateMetaData();
            SendMailExpired(model, iel);
        }

        /// <summary>
        /// Same layout as SendMailEvalFinished, but the bold status text is the commercial expiry
        /// string and errors go to the caller's listener.
        /// </summary>
        public void SendMailCommercFinished(IErrorListener iel)
        {
			string reportText = TechnicalResources.STR_REPORT_HEADER;
			reportText += TechnicalResources.STR_REPORT_STYLES_HEADER;
            reportText += Funcs.CultureFormatter(
                CultureInfo.CurrentCulture, Resources36.STR_ERR_FINISHED,
                "<B>" + Resources36.STR_COMMERCIAL_EXPIRED + "</B>");
			reportText += "<BR>";
			reportText += "<BR>";
			reportText += Funcs.CurrentCultureFormatter(Resources36.ThisIsAnAutomat, Funcs.MachineName); // "This is an automated email."
			reportText += "<BR>";
			reportText += "<BR>";
            reportText += TechnicalResources36.HorizonatalLine;
            reportText += "<BR>";
			reportText += Funcs.Formatter(Resources36.STR_MAIL_BODY_ADMIN_FOOTER);
			reportText += TechnicalResources.STR_REPORT_STYLES_FOOTER;
			reportText += TechnicalResources.STR_REPORT_FOOTER;
			Mailer sender = new Mailer(mTaskInfo, mEdition, reportText);

			sender.SendMailToAdmins(ReportOptions.Changes, iel);
        }

        public void SendMailCommercFinished2(IErrorListener iel)
        {
            LicenseExpiredModel model = new LicenseExpiredModel();
            model.Metadata = HtmlReport3.CreateMetaData();
            // Marking the license as non-evaluation makes the same model and transform describe a
            // commercial license expiry.
            model.Metadata.License.IsEvaluation = false;

            SendMailExpired(model, iel);
        }

        /// <summary>
        /// Used by the model-based senders: renders the model to HTML in memory and mails it to
        /// administrators.
        /// </summary>
        private void SendMailExpired(LicenseExpiredModel model, IErrorListener iel)
        {
            string reportText = HtmlReport3.BuildInMemory(model, new LicenseExpiredXsltBuilder().Build());
            
            Mailer sender = new Mailer(mTaskInfo, mEdition, reportText);

            sender.SendMailToAdmins(ReportOptions.Changes, iel);
        }

        public void SendMailBuildNewerThanSupport(string productCode, IErrorListener iel)
        {
			string reportText = TechnicalResources.STR_REPORT_HEADER;
			reportText += TechnicalResources.STR_REPORT_STYLES_HEADER;
            // The message put in here is the license generation text for the product code, without
            // the bold tags the other plain messages use.
            reportText += Funcs.CurrentCultureFormatter(Resources36.STR_ERR_FINISHED,
                                      LicenseHelper.GetOldLicenseGenerationText(true, productCode));
			reportText += "<BR>";
			reportText += "<BR>";
			reportText += Funcs.CurrentCultureFormatter(Resources36.ThisIsAnAutomat, Funcs.MachineName); // "This is an automated email."
			reportText += "<BR>";
			reportText += "<BR>";
            reportText += TechnicalResources36.HorizonatalLine;
            reportText += "<BR>";
			reportText += Funcs.Formatter(Resources36.STR_MAIL_BODY_ADMIN_FOOTER);
			reportText += TechnicalResources.STR_REPORT_STYLES_FOOTER;
			reportText += TechnicalResources.STR_REPORT_FOOTER;
			Mailer sender = new Mailer(mTaskInfo, mEdition, reportText);

			sender.SendMailToAdmins(ReportOptions.Changes, iel);
        }

        public void SendMailBuildNewerThanSupport2(string productCode, IErrorListener iel)
        {
            // Sends the same model-based commercial expiry mail as SendMailCommercFinished2.
            SendMailCommercFinished2(iel);
        }
    }
}
