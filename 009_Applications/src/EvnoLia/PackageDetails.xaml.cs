/*
 * A WPF dialog that gathers the settings for a script package: privilege, script type, assays, the
 * xaml files to include, and whether to encrypt. The constructor fills the combos and the assay
 * list from MetaData and binds the visible script list to a collection of file names. Full paths
 * are kept in a second list that runs alongside it. Assays can be chosen only while the script
 * type is "PostHyb". Save and Cancel close the window with DialogResult true or false, and callers
 * read the results through the public properties.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvnoLia
{
    public partial class PackageDetails : Window
    {
        // Fields
        private ObservableCollection<string> m_FileNames;
        /// <summary>
        /// Holds full paths, while m_FileNames holds only the file-name part that the list shows.
        /// The two lists are added to together but are removed from by matching names against
        /// paths.
        /// </summary>
        private List<string> m_FilePaths;
        private PackageDetailsMode m_Mode;

        // Methods
        public PackageDetails()
        {
            InitializeComponent();
            m_FileNames = new ObservableCollection<string>();
            m_FilePaths = new List<string>();
            foreach (string privilege in EvnoLiaActivities.General.MetaData.GetPrivileges())
            {
                PrivilegeCombo.Items.Add(privilege);
            }
            foreach (string scriptType in EvnoLiaActivities.General.MetaData.GetScriptTypes())
            {
                ScriptTypeCombo.Items.Add(scriptType);
            }
            foreach (string protocol in EvnoLiaActivities.General.MetaData.GetProtocolNames())
            {
                AssayList.Items.Add(protocol);
            }
            // Binding to the ObservableCollection means adds and removes show up in the list
            // without a manual refresh.
            ScriptList.ItemsSource = m_FileNames;
            // With non-empty lists, this starts both combos on their first entry so SelectedValue
            // is not null when ToString is called on it in SelectAssay and ScriptTypeChanged.
            PrivilegeCombo.SelectedIndex = 0;
            ScriptTypeCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Uniqueness is checked by file name only. For example, C:\a\x.xaml and C:\b\x.xaml clash,
        /// so the second is rejected with a message and goes into neither list.
        /// </summary>
        public void AddXamlFile(string fileName)
        {
            var file = System.IO.Path.GetFileName(fileName);
            if (!m_FileNames.Contains(file))
            {
                m_FileNames.Add(file);
                m_FilePaths.Add(fileName);
            }
            else
            {
                MessageBox.Show("Each file name in a script package must be unique.", "Unique Name Required", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// This does nothing unless the script type is already PostHyb, so set ScriptType first. It
        /// selects the first exact match and ignores names that are not in the list.
        /// </summary>
        public void SelectAssay(string AssayName)
        {
            if (ScriptTypeCombo.SelectedValue.ToString() == "PostHyb")
            {
                foreach (string assayItem in AssayList.Items)
                {
                    if (assayItem == AssayName)
                    {
                        AssayList.SelectedItems.Add(assayItem);
                        break;
                    }
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void AddXamlsButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select Xaml Files To Include in Package",
                DefaultExt = ".xaml",
                Filter = "Xaml documents (.xaml)|*.xaml",
                Multiselect = true,
                CheckFileExists = true
            };

            if (dialog.ShowDialog() == true)
            {
                foreach (string fileName in dialog.FileNames)
                {
                    AddXamlFile(fileName);
                }
            }
        }

        private void RemoveXamlsButton_Click(object sender, RoutedEventArgs e)
        {
            var fileNames = new List<string>();
            var filePaths = new List<string>();
            // The selection is copied first because removing items from m_FileNames changes
            // ScriptList.SelectedItems.
            var selectedItems = new List<string>(ScriptList.SelectedItems.Cast<string>());

            selectedItems.ForEach(item =>
            {
                // The path is found by "\" plus the name, so "x.xaml" matches "C:\s\x.xaml".
                // Single expects exactly one stored path to contain that text and throws
                // otherwise.
                var tempItem = "\\" + item;
                fileNames.Add(item);
                filePaths.Add(m_FilePaths.Single<string>(fp => fp.Contains(tempItem)));
            });

            fileNames.ForEach(fn => m_FileNames.Remove(fn));
            filePaths.ForEach(fp => m_FilePaths.Remove(fp));
        }

        private void ScriptTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ScriptTypeChanged();
        }

        private void ScriptTypeChanged()
        {
            // Leaving PostHyb clears any chosen assays, so Assays returns an empty list for other
            // script types.
            if (ScriptTypeCombo.SelectedValue.ToString() != "PostHyb")
            {
                AssayList.SelectedItems.Clear();
                AssayList.IsEnabled = false;
            }
            else
            {
                AssayList.IsEnabled = true;
            }
        }

        // Properties
        public bool EncryptPackage { get { return chkEncrypt.IsChecked.Value; } }
        /// <summary>
        /// Builds a new list of the selected assay names on each read.
        /// </summary>
        public List<string> Assays
        {
            get
            {
                var list = new List<string>();
                foreach (string item in AssayList.SelectedItems)
                {
                    list.Add(item);
                }
                return list;
            }
        }

        /// <summary>
        /// Returns the dialog's own list rather than a copy, so a caller's changes affect the
        /// dialog's state.
        /// </summary>
        public List<string> FilePaths
        {
            get
            {
                return m_FilePaths;
            }
        }

        public PackageDetailsMode Mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                m_Mode = value;
                // Only CreateNew labels the button "Save"; every other mode shows "Update".
                if (m_Mode == PackageDetailsMode.CreateNew)
                {
                    SaveButton.Content = "Save";
                }
                else
                {
                    SaveButton.Content = "Update";
                }
            }
        }

        public string Privilege
        {
            get
            {
                // Returns null when nothing is selected.
                return (string)PrivilegeCombo.SelectedValue;
            }
            set
            {
                PrivilegeCombo.SelectedValue = value;
            }
        }

        public string ScriptType
        {
            get
            {
                return (string)ScriptTypeCombo.SelectedValue;
            }
            set
            {
                ScriptTypeCombo.SelectedValue = value;
                ScriptTypeChanged();// to handle if the scripttype didnt actually change from whats showing
            }
        }

        // Nested Types
        public enum PackageDetailsMode
        {
            CreateNew,
            Update
        }
    }
}
