/*
 * Drives the first-run licence prompt through FrmMain. With the agreement unset, No leaves it
 * unset and disposes the main window, while Yes sets it and re-enables the window. Once the
 * licence is agreed, no licence window opens at all. Test parallelism is off because the tests
 * share Settings.Default and the application's open forms.
 */
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VKMD.Tests
{
	public class LicenceTests
	{
		[Fact]
		public void NoClosesTheProgramAndYesOpensIt()
		{
			bool agreed = Settings.Default.Agreed;
			try
			{
				Settings.Default.Agreed = false;
				FrmMain main = LicenceTests.Show();
				LicenceTests.Click("btnNo");
				Assert.False(Settings.Default.Agreed);
				Assert.True(main.IsDisposed);

				main = LicenceTests.Show();
				LicenceTests.Click("btnYes");
				Assert.True(Settings.Default.Agreed);
				Assert.False(main.IsDisposed);
				Assert.True(main.Enabled);
				main.Close();

				main = LicenceTests.Show();
				Assert.Null(Application.OpenForms["FrmLicence"]);
				Assert.True(main.Enabled);
				main.Close();
			}
			finally
			{
				Settings.Default.Agreed = agreed;
				Settings.Default.Save();
			}
		}

		internal static FrmMain Show()
		{
			FrmMain main = new FrmMain();
			main.Show();
			// Pumps messages so the Shown handler runs and opens the licence window.
			Application.DoEvents();
			return main;
		}

		internal static void Click(string button)
		{
			Form licence = Application.OpenForms["FrmLicence"];
			Assert.False(Application.OpenForms["FrmMain"].Enabled);
			((Button)licence.Controls[button]).PerformClick();
			Application.DoEvents();
		}
	}
}
