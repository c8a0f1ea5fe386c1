/*
 * Shows an about window whose text is the product name followed by the executing assembly's
 * version number.
 */
using System.Windows;
using System.Reflection;

namespace EvnoLia
{
  /// <summary>
  ///   Interaction logic for About.xaml
  /// </summary>
  public partial class About : Window
  {
    public About()
    {
      InitializeComponent();
      txtAbout.Text = "EvnoLia v" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
  }
}
