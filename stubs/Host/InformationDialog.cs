// Stand-in for the host's information dialogs: WPF's MessageBox asks instead.
using System.Windows;

namespace CalsaVel.Vegas.VegasUtilities
{
    public static class InformationDialog
    {
        public static void ShowDialogOk(string caption, string text)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK);
        }

        public static bool ShowDialogYesNo(string caption, string text)
        {
            return MessageBox.Show(text, caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }
    }
}
