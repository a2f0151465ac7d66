/*
 * Opens a form through the management console's hosting types, reached entirely by reflection, and
 * reads the database name from a registry setting. ShowDialogFromConsole passes
 * ShowDialogFromConsoleInvokeMethod as a callback, so the form's ShowDialog runs inside the call
 * made on the scope node's Content object.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace PrivaLio
{
    public class EMC_Utils {

        /// <summary>
        /// Returns an empty string when the setting lookup gives null.
        /// </summary>
        static string GetDBName()
        {
            string sDBName = string.Empty;

            object DBName = DB_Utils.GetRegistryDBSetting(string.Empty, "DBName", "");
            if (DBName != null)
            {
                sDBName = DBName.ToString();
            }

            return sDBName;
        }

        /// <summary>
        /// Any exception in the type lookups or the invoke is swallowed and reported as
        /// DialogResult.Cancel.
        /// </summary>
        public static DialogResult ShowDialogFromConsole(Form form, object scopeNode)
        {
            try
            {
                System.Reflection.Assembly asmWinForms = System.Reflection.Assembly.LoadWithPartialName("System.Windows.Forms");
                System.Type formType = asmWinForms.GetType("Microsoft.EnterpriseManagement.UI.WinForms.FormHost", true, true);

                System.Reflection.MemberInfo memberInfo =
                    formType.BaseType.GetMember("Content")[0];
                object control = formType.InvokeMember("Content",
                    System.Reflection.BindingFlags.GetProperty, null,
                    scopeNode, null);

                // The order of the argument array, control then form then assembly, must match the
                // callback's parameter order.
                return (DialogResult)
                    (((PropertyInfo)memberInfo).PropertyType.GetMethod("ShowDialog", new Type[] { typeof(ShowDialogHandler), typeof(object[]) })).Invoke(control, new object[] { new ShowDialogHandler(ShowDialogFromConsoleInvokeMethod), new object[] { control, form, asmWinForms } });
            }
            catch (Exception) { }

            return DialogResult.Cancel;
        }

        /// <summary>
        /// Reads Content from the control through the IContentControl interface and calls
        /// FormHost.ShowDialog(Form) on that object.
        /// </summary>
        static DialogResult ShowDialogFromConsoleInvokeMethod(object control, object form, object asmWinForms)
        {
            System.Type content = (asmWinForms as System.Reflection.Assembly).GetType("Microsoft.EnterpriseManagement.UI.WinForms.IContentControl", true, true);
            System.Reflection.MethodInfo smi = (asmWinForms as System.Reflection.Assembly).GetType("Microsoft.EnterpriseManagement.UI.WinForms.FormHost", true, true).GetMethod("ShowDialog", new Type[] { typeof(System.Windows.Forms.Form) });

            object obj = content.InvokeMember("Content",
                    System.Reflection.BindingFlags.GetProperty, null,
                    control, null);

            return (DialogResult)smi.Invoke(obj, new object[] { form });
        }

        /// <summary>
        /// Three object parameters so that it fits the reflected ShowDialog(ShowDialogHandler,
        /// object[]) call.
        /// </summary>
        private delegate DialogResult ShowDialogHandler(object p0, object p1, object p2);
    }
}
