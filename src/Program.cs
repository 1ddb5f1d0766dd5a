/*
 * Runs the main window on a single-threaded apartment thread until it closes.
 */
using System;
using System.Windows.Forms;
namespace VKMD
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.Run(new FrmMain());
		}
	}
}
