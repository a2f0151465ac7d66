/*
 * Sends an HTML report, made of the body given at construction plus any file attachments,
 * separately to each address in the task's changes-report list. Each send goes through
 * SendMailTryNewSsl, which uses System.Web.Mail with CDO configuration fields for implicit SSL and
 * System.Net.Mail SmtpClient otherwise. The certificate callback stores policy errors in the
 * instance during a send, and the catch block reads them to decide whether to send a second
 * message, which is rebuilt with a text attachment noting the certificate error. A failure for one
 * address is traced and passed to the error listener, and sending moves on to the next address.
 */
using System;
using System.IO;

using System.Net.Mail;
using System.Net.Security;
using FSCRLib.ServerSessions;
using FSCRLib.Properties;
using System.Collections.Generic;
using System.Text;
using FSCRLib.TaskInfo.Version2;
using FSCRLib.TaskInfo;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace FSCRLib.Impl
{
  public class Mailer
  {
    private const Int32 CdoSendUsingPort = 2;
    private const Int32 CdoAnonymous = 0;
    private const Int32 CdoBasic = 1;

    /// <summary>
    /// File paths, opened again for each message built; they stay across SendMailToAdmins calls
    /// until RemoveAllAttacments is called.
    /// </summary>
    private readonly List<String> attachments = new List<string>();
    private readonly CTaskInfo taskInfo;
    private readonly EditionType edition;
    private readonly String body;
    /// <summary>
    /// Written by RemoteServerCertification during an SmtpClient send and read in the catch of
    /// SendMailTryNewSsl.
    /// </summary>
    private SslPolicyErrors sslPolicyErrors;

    public Mailer(CTaskInfo ti, EditionType edition, string reportBody)
    {
      this.taskInfo = ti;
      this.edition = edition;
      this.body = reportBody;
    }
    
    public void AddAttachment(String path)
    {
      // Null and empty paths are dropped without notice; a duplicate path is added again and
      // attached twice.
      if (!String.IsNullOrEmpty(path))
      {
        this.attachments.Add(path);
      }
    }

    public void RemoveAllAttacments()
    {
      attachments.Clear();
    }

    /// <summary>
    /// Only a null listener throws. Errors from parsing, building or sending for an address become
    /// warnings, and the method then returns true. reportOptions affects only the subject line.
    /// </summary>
    public Boolean SendMailToAdmins(ReportOptions reportOptions, IErrorListener errorListener)
    {
      if (errorListener == null)
      {
        throw new ArgumentNullException("errorListener");
      }

      MailAddress address = null;

      foreach (var addressString in taskInfo.ChangesReportAddressList)
      {
        try
        {
          var possibleAddress = new MailAddress(addressString);
          address = possibleAddress;
          SendMailTryNewSsl(taskInfo, address, reportOptions, errorListener);
        }
        catch (Exception ex)
        {
          Tracer.TraceFormatInfo(Resources.STR_WRN_FAIL_NOTIF_ADMIN, addressString, ex);
          errorListener.Add(new Error(SeverityLevel.Warning, Funcs.MachineName, CreateErrorMessage(ex)));
        }
      }

      return true;
    }

    /// <summary>
    /// On any failure, for example an attachment path that cannot be opened or a malformed From
    /// address, the partly built message is disposed and the exception is rethrown, so the caller
    /// never receives a half-built message.
    /// </summary>
    private MailMessage BuildNetMail(CTaskInfo ti, MailAddress address, ReportOptions reportOptions, IErrorListener errorListener)
    {
      MailMessage message = null;

      try
      {
        message = new MailMessage();

        message.Subject = GetMailSubject(reportOptions);
        message.IsBodyHtml = true;
        message.Body = body;

        foreach (var attachment in attachments)
        {
          message.Attachments.Add(new Attachment(attachment));
        }

        message.To.Add(address.Address);
        message.SubjectEncoding = Encoding.UTF8;
        message.BodyEncoding = Encoding.UTF8;
        message.From = new MailAddress(ti.StrSmtpFromAddress);

        return message;
      }
      catch
      {
        if (message != null)
        {
          message.Dispose();
        }
        throw;
      }
    }

    private MailAddressCollection BuildAdminCollection(IEnumerable<String> adminList, IErrorListener errorListener)
    {
      var adminMailToCollection = new MailAddressCollection();
      foreach (var address in adminList)
      {
        try
        {
          adminMailToCollection.Add(new MailAddress(address));
        }
        catch (Exception ex)
        {
          var message = Resources.InvalidMailAddress;
          Tracer.TraceFormatInfo(message, address, ex);
          errorListener.Add(new Error(SeverityLevel.Warning, Funcs.MachineName, Funcs.CurrentCultureFormatter(message, new Object[] { address, ex.Message })));
        }
      }

      return adminMailToCollection;
    }

    /// <summary>
    /// SmtpMail.Send reads its connection settings from the CDO configuration fields, so the
    /// server, port, SSL and authentication settings travel inside the message. Authentication
    /// starts anonymous and is switched to basic, with user name and password, only when
    /// authentication is enabled and both the logon name and the password are present. The field is
    /// added before the indexer overwrites it.
    /// </summary>
    private System.Web.Mail.MailMessage BuildMailMessageEx(CTaskInfo ti, MailAddress address, ReportOptions reportOptions, IErrorListener errorListener)
    {
      var mailMessage = new System.Web.Mail.MailMessage();
      foreach (var path in attachments)
      {
        mailMessage.Attachments.Add(new System.Web.Mail.MailAttachment(path));
      }

      mailMessage.To = address.ToString();
      mailMessage.From = ti.StrSmtpFromAddress;
      mailMessage.Subject = GetMailSubject(reportOptions);
      mailMessage.Body = this.body;
      mailMessage.BodyEncoding = Encoding.UTF8;
      mailMessage.BodyFormat = System.Web.Mail.MailFormat.Html;
      mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", ti.SmtpServer);
      mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", ti.SmtpPort);
      mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", ti.UseSmtpSsl);
      mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", CdoSendUsingPort);
      mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", CdoAnonymous);
      if (ti.UseSmtpAuthentication && ti.SmtpAuthLogonName != null && ti.SmtpAuthPassword != null)
      {
        mailMessage.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = CdoBasic;
        mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", ti.SmtpAuthLogonName);
        mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", sessioninterfaces.EllaVanEncription.Decrypt(ti.SmtpAuthPassword));
      }

      return mailMessage;
    }

    private SmtpClient CreateSmtpClient(CTaskInfo ti)
    {
      SmtpClient smtpClient = new SmtpClient();

      smtpClient.Host = ti.SmtpServer;
      smtpClient.Port = ti.SmtpPort;

      if (ti.UseSmtpAuthentication)
      {
        if (ti.SmtpAuthLogonName != null && ti.SmtpAuthPassword != null)
        {
          var credential = new NetworkCredential();
          var parts = ti.SmtpAuthLogonName.Split('\\');

          if (parts.Length == 2)
          {
            credential.Domain = parts[0];
            credential.UserName = parts[1];
          }
          else
          {
            credential.UserName = parts[0];
          }

          credential.Password = sessioninterfaces.EllaVanEncription.Decrypt(ti.SmtpAuthPassword);
          smtpClient.Credentials = credential;
        }
      }

      smtpClient.EnableSsl = ti.UseSmtpSsl;

      if (smtpClient.EnableSsl)
      {  
        // ServicePointManager.ServerCertificateValidationCallback is static, so this callback
        // applies to the whole process until it is replaced, and it records the errors in this
        // instance.
        System.Net.ServicePointManager.ServerCertificateValidationCallback = RemoteServerCertification;
      }

      // SmtpClient.Timeout is in milliseconds, so this is 1,000,000 ms, about 16.7 minutes.
      smtpClient.Timeout = 1000000;

      return smtpClient;
    }

    private void SendMailTryNewSsl(CTaskInfo ti, MailAddress address, ReportOptions reportOptions, IErrorListener errorListener)
    {
      var mailMessage = default(MailMessage);
      try
      {
        // SmtpClient.EnableSsl uses STARTTLS, so implicit SSL is sent through System.Web.Mail
        // instead.
        if (ti.UseSmtpSsl && ti.SslSecurity == SslSecurity.Implicit)
        {
          var oldMessage = BuildMailMessageEx(ti, address, reportOptions, errorListener);
          {
            SendMailImplicitSsl(oldMessage);
          }
        }
        else
        {
          mailMessage = BuildNetMail(ti, address, reportOptions, errorListener);
          {
            CreateSmtpClient(ti).Send(mailMessage);
          }
        }
      }
      catch (Exception ex)
      {
        // A second attempt is made only when SSL is on and the last certificate check reported
        // errors; any other failure is rethrown to SendMailToAdmins. If the registry flag is 0,
        // the exception ends here and no warning is recorded.
        if (ti.UseSmtpSsl && sslPolicyErrors != SslPolicyErrors.None)
        {
          Tracer.TraceFormatInfo("Trying to ignore SSL errors. Reason '{0}'", ex);
          ServicePointManager.ServerCertificateValidationCallback = ApproveServerCertificate;

          if (IsSendSecondMailMessage() != 0)
          {
            CreateSmtpClient(ti).Send(SendMailIgnoreSSLErrors(ti, address, reportOptions, errorListener));
          }
        }
        else
        {
          throw;
        }
      }
      finally
      {
        // Disposes only the System.Net.Mail message from the first attempt.
        if (mailMessage != null)
        {
          mailMessage.Dispose();
        }
      }
    }

    /// <summary>
    /// Rebuilds the message, reads the first attachment as text, writes that text followed by a
    /// certificate-error line naming the SMTP host to a temp file, then replaces all attachments
    /// with that one file. With two attachments, only the first one's text survives; with none, the
    /// file holds only the error line. The client is used here only for its Host.
    /// </summary>
    private MailMessage SendMailIgnoreSSLErrors(CTaskInfo ti, MailAddress address, ReportOptions reportOptions, IErrorListener errorListener)
    {
      MailMessage message = null;
      Attachment attachment = null;

      try
      {
        message = BuildNetMail(ti, address, reportOptions, errorListener);
        var client = CreateSmtpClient(ti);

        // A fixed name in the temp folder; StreamWriter(path) overwrites it on each call.
        var copiedReport = Funcs.Combine(System.IO.Path.GetTempPath(), TechnicalResources.WarningsTxt);

        if (message.Attachments.Count > 0)
        {
          using (var reader = new StreamReader(message.Attachments[0].ContentStream))
          {
            var reportBody = reader.ReadToEnd();

            using (var writer = new StreamWriter(copiedReport))
            {
              writer.Write(reportBody);
              writer.WriteLine(Funcs.CultureFormatter(System.Globalization.CultureInfo.CurrentCulture,
                Resources.SMTP_SSL_CERT_ERROR, client.Host));
            }
          }
          message.Attachments.Clear();
        }
        else
        {
          using (var writer = new StreamWriter(copiedReport))
          {
            writer.WriteLine(Funcs.CultureFormatter(System.Globalization.CultureInfo.CurrentCulture, Resources.SMTP_SSL_CERT_ERROR,
              client.Host));
          }
        }

        attachment = new Attachment(copiedReport);
        message.Attachments.Add(attachment);

        return message;
      }
      catch
      {
        if (message != null)
        {
          message.Dispose();
        }

        if (attachment != null)
        {
          attachment.Dispose();
        }
        throw;
      }
    }

    /// <summary>
    /// Reads a value under the product's HKLM key. A missing key or value yields 1, so the retry is
    /// on by default and only 0 turns it off. A value that is not a DWORD makes the (Int32) cast
    /// throw, and SendMailToAdmins then records it as a warning.
    /// </summary>
    static private Int32 IsSendSecondMailMessage()
    {
      var keyName = TechnicalResources.SMTPSecondAttempt;
      var productKey = Funcs.GetProductRegistryKey(Globals.ProductCode);
      var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(productKey, true);
      Int32 isSendSecondAttempt = 1; // true
      if (regKey != null)
      {
        isSendSecondAttempt = (Int32)regKey.GetValue(keyName, 1);
      }

      return isSendSecondAttempt;
    }

    /// <summary>
    /// Records the errors for SendMailTryNewSsl and accepts the certificate only when there are
    /// none.
    /// </summary>
    private Boolean RemoteServerCertification(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      this.sslPolicyErrors = sslPolicyErrors;

      if (sslPolicyErrors != SslPolicyErrors.None)
      {
        return false;
      }

      return true;

    }

    public static bool ApproveServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      return true;
    }

    static private ICollection<String> GetMailToCollection(CTaskInfo ti, ReportOptions reportOptions)
    {
      if ((reportOptions & ReportOptions.Warnings) > 0)
      {
        return new System.Collections.ObjectModel.Collection<String>(ti.ChangesReportAddressList);
      }
      else
      {
        return new System.Collections.ObjectModel.Collection<String>(ti.AccessReportAddressList);
      }
    }

    /// <summary>
    /// In the full edition, the subject is formatted with the unescaped profile name. Other
    /// editions use fixed Resources36 strings with no profile name. The Warnings flag chooses
    /// between the admin subject and the access subject.
    /// </summary>
    private String GetMailSubject(ReportOptions severity)
    {
      var profile = CTaskInfo.UnenscapeProfileName(taskInfo.ProfileName);
      var result = String.Empty;

      if (edition == EditionType.FullEdition)
      {
        if ((severity & ReportOptions.Warnings) > 0)
        {
          result = Funcs.CurrentCultureFormatter(Resources.STR_MAIL_SUBJ_ADMIN, new Object[] { profile });
        }
        else
        {
          result = Funcs.CurrentCultureFormatter(Resources.STR_MAIL_SUBJ_ADMIN_ACCESS, new Object[] { profile });
        }
      }
      else
      {
        if ((severity & ReportOptions.Warnings) > 0)
        {
          result = Resources36.STR_MAIL_SUBJ_ADMIN_OLD;
        }
        else
        {
          result = Resources36.STR_MAIL_SUBJ_ADMIN_ACCESS_OLD;
        }
      }

      return result;
    }

    private static void SendMailImplicitSsl(System.Web.Mail.MailMessage message)
    {
      System.Web.Mail.SmtpMail.Send(message);
    }

    /// <summary>
    /// Recipient failures are turned into a message naming the failed recipient; other exceptions
    /// give their Message, and a null exception gives an empty string.
    /// </summary>
    static private string CreateErrorMessage(Exception ex)
    {
      if (ex == null)
      {
        return String.Empty;
      }

      var mailToException = ex as SmtpFailedRecipientException;
      var mailToMultiException = ex as SmtpFailedRecipientsException;

      if (mailToException != null)
      {
        return Funcs.Formatter(Resources.MailRecipientError, mailToException.FailedRecipient, ex.Message);
      }
      else if (mailToMultiException != null)
      {
        return Funcs.Formatter(Resources.MailRecipientError, mailToMultiException.FailedRecipient, ex.Message);
      }
      else
      {
        return ex.Message;
      }
    }
  }
}
