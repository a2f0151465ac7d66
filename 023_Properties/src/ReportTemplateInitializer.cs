/*
 * Makes sure each template path in the task points at an existing file. Empty admin, user, SMS,
 * manager and account-expiry template settings get default names in a Reports/TemplateFolder
 * directory next to the executable. Any file that does not exist yet is written with default text
 * from StringResources. Paths the task already holds are kept, and existing files are not
 * overwritten, so edited templates are preserved. The task is passed by ref and its path
 * properties are updated in place.
 */
using System.IO;
using Ellavan.PEA.Library;

public static class ReportTemplateInitializer
{
    public static void PrepareReportTemplates(ref CTaskInfo taskInfo)
    {
        // GetDirectoryName returns null when the executable path has no directory part, and the
        // default-path assignments below are only made when the path is not null.
        string path = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        if (path != null)
            path = Path.Combine(path, "Reports");
        if (path != null)
            path = Path.Combine(path, taskInfo.TemplateFolder);

        if (path != null)
        {
            // Created before any default file is written into it, because File.WriteAllText does
            // not create missing folders.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            taskInfo.AdminReportTemplate = string.IsNullOrEmpty(taskInfo.AdminReportTemplate) ? Path.Combine(path, "ExpiringEmailTemplate.htm") : taskInfo.AdminReportTemplate;
            // Each of the four user e-mail slots gets its own default only when empty. Slot 3
            // defaults to the same file name as slot 0, so both share one file unless they are
            // configured separately.
            taskInfo.UserReportTemplates[0] = string.IsNullOrEmpty(taskInfo.UserReportTemplates[0]) ? Path.Combine(path, "firstnotificationEmailTemplate.htm") : taskInfo.UserReportTemplates[0];
            taskInfo.UserReportTemplates[1] = string.IsNullOrEmpty(taskInfo.UserReportTemplates[1]) ? Path.Combine(path, "secondnotificationEmailTemplate.htm") : taskInfo.UserReportTemplates[1];
            taskInfo.UserReportTemplates[2] = string.IsNullOrEmpty(taskInfo.UserReportTemplates[2]) ? Path.Combine(path, "thirdnotificationEmailTemplate.htm") : taskInfo.UserReportTemplates[2];
            taskInfo.UserReportTemplates[3] = string.IsNullOrEmpty(taskInfo.UserReportTemplates[3]) ? Path.Combine(path, "firstnotificationEmailTemplate.htm") : taskInfo.UserReportTemplates[3];
        }


        // Existence is checked for each path, so a custom path already set on the task is also
        // seeded with default text if its file is missing.
        if (!File.Exists(taskInfo.AdminReportTemplate))
            File.WriteAllText(taskInfo.AdminReportTemplate, StringResources.GetText02());


        if (!File.Exists(taskInfo.UserReportTemplates[0]))
            File.WriteAllText(taskInfo.UserReportTemplates[0], StringResources.GetText89());
        if (!File.Exists(taskInfo.UserReportTemplates[1]))
            File.WriteAllText(taskInfo.UserReportTemplates[1], StringResources.GetText89());
        if (!File.Exists(taskInfo.UserReportTemplates[2]))
            File.WriteAllText(taskInfo.UserReportTemplates[2], StringResources.GetText89());
        if (!File.Exists(taskInfo.UserReportTemplates[3]))
            File.WriteAllText(taskInfo.UserReportTemplates[3], StringResources.GetText89());

        if (path != null)
        {
            // The SMS slots follow the same pattern as the e-mail slots but use plain-text file
            // names, and slot 3 again reuses slot 0's name.
            taskInfo.UserSmsReportTemplates[0] = string.IsNullOrEmpty(taskInfo.UserSmsReportTemplates[0]) ? Path.Combine(path, "firstnotificationSMSTemplate.txt") : taskInfo.UserSmsReportTemplates[0];
            taskInfo.UserSmsReportTemplates[1] = string.IsNullOrEmpty(taskInfo.UserSmsReportTemplates[1]) ? Path.Combine(path, "secondnotificationSMSTemplate.txt") : taskInfo.UserSmsReportTemplates[1];
            taskInfo.UserSmsReportTemplates[2] = string.IsNullOrEmpty(taskInfo.UserSmsReportTemplates[2]) ? Path.Combine(path, "thirdnotificationSMSTemplate.txt") : taskInfo.UserSmsReportTemplates[2];
            taskInfo.UserSmsReportTemplates[3] = string.IsNullOrEmpty(taskInfo.UserSmsReportTemplates[3]) ? Path.Combine(path, "firstnotificationSMSTemplate.txt") : taskInfo.UserSmsReportTemplates[3];
        }

        if (!File.Exists(taskInfo.UserSmsReportTemplates[0]))
            File.WriteAllText(taskInfo.UserSmsReportTemplates[0], StringResources.GetText12());
        if (!File.Exists(taskInfo.UserSmsReportTemplates[1]))
            File.WriteAllText(taskInfo.UserSmsReportTemplates[1], StringResources.GetText12());
        if (!File.Exists(taskInfo.UserSmsReportTemplates[2]))
            File.WriteAllText(taskInfo.UserSmsReportTemplates[2], StringResources.GetText12());
        if (!File.Exists(taskInfo.UserSmsReportTemplates[3]))
            File.WriteAllText(taskInfo.UserSmsReportTemplates[3], StringResources.GetText12());


        // The manager and account-expiry templates are handled one at a time: the default name is
        // set first, then the file is written only if it is missing.
        if (path != null)
            taskInfo.ManagerReportTemplate = string.IsNullOrEmpty(taskInfo.ManagerReportTemplate) ? Path.Combine(path, "ManagerNotificationTemplate.htm") : taskInfo.ManagerReportTemplate;
        if (!File.Exists(taskInfo.ManagerReportTemplate))
            File.WriteAllText(taskInfo.ManagerReportTemplate, StringResources.GetText07());

        if (path != null)
            taskInfo.AccountExpTemplate = string.IsNullOrEmpty(taskInfo.AccountExpTemplate) ? Path.Combine(path, "ExpiringAccountEmailTemplate.htm") : taskInfo.AccountExpTemplate;
        if (!File.Exists(taskInfo.AccountExpTemplate))
            File.WriteAllText(taskInfo.AccountExpTemplate, StringResources.GetText01());
    }
}
