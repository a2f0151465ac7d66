/*
 * Grays the close command in a form's window menu through user32 calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static class SystemMenuHelper
{
	[DllImport("user32.dll", CharSet = CharSet.Auto)]
	private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

	[DllImport("user32.dll", CharSet = CharSet.Auto)]
	private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

	public static void SetCloseButtonEnabled(Form form, bool enabled)
	{
		IntPtr handle = form.Handle;
		// 0xF060 is SC_CLOSE and 1 is MF_GRAYED; the enabled argument is passed as GetSystemMenu's
		// revert flag.
		EnableMenuItem(GetSystemMenu(handle, enabled), 0xF060u, 1u);
	}
}
