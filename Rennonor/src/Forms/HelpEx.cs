/*
 * Opens a help file through Windows Forms Help, but first checks that the file exists and shows a
 * message box instead when it does not. One overload takes the keyword and navigator that a
 * HelpProvider holds for a control; the other opens the file for a form.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace Rennonor.Forms
{
  public sealed class HelpEx
  {
    public static void ShowHelp(HelpProvider provider, Control control, string HelpPath)
    {
      if (control == null)
        throw new ArgumentNullException("control", "must supply a help-enabled control");

      // make sure the help file exists
      if (!CheckHelp(HelpPath))
        return;

      // The provider must not be null, because only control is checked.
      string keyword = provider.GetHelpKeyword(control);
      HelpNavigator navigator = provider.GetHelpNavigator(control);

      Help.ShowHelp(control.FindForm(), HelpPath, navigator, keyword);
    }

    public static void ShowHelp(Form parent, string HelpPath)
    {
      // make sure the help file exists
      if (!CheckHelp(HelpPath))
        return;

      Form form = parent;
      // With no parent, a new Form is created only to act as the owner of the help window.
      if (form == null)
        form = new Form();

      Help.ShowHelp(form, HelpPath);
    }

    private static bool CheckHelp(string path)
    {
      bool ok = File.Exists(path);
      if (!ok)
        MessageBox.Show("I'm sorry, but I can't find my help file at "+path, "Missing Help");
      return ok;
    }

    private HelpEx() {}
  }
}
