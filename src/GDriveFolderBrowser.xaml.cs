/*
 * Shows a dialog for picking or creating a Google Drive folder inside a TreeView that the caller
 * builds and passes in. The constructor places that tree in the GDTD grid and saves the view
 * model's current remote path and folder ID. OK writes the selected item's header and Tag (its
 * Drive ID) to the view model. Cancel restores the saved values, and closing any other way clears
 * both; the exit flag tells Window_Closing which case applies. A new folder is created in Drive as
 * soon as Return is pressed in its name box, and that also writes the folder into the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using File = Google.Apis.Drive.v2.Data.File;

namespace g2sSysTrayApp
{
    /// <summary>
    /// Interaction logic for GDriveFolderBrowser.xaml
    /// </summary>
    public partial class GDriveFolderBrowser
    {
        private const string googleFolderMIMEType = "application/vnd.google-apps.folder";
        private TreeView _tv;

        private string _ID;
        private string _Secret;
        private string _cnwPath;
        private readonly GDriveModel _gdM;
        private g2sConfigViewModel _g2sCVM;
        /// <summary>
        /// Set by OK and Cancel before Close so that Window_Closing leaves the values they wrote in
        /// place.
        /// </summary>
        private bool exit;
        /// <summary>
        /// Values saved at construction, which Cancel restores even if createFolder has overwritten
        /// them.
        /// </summary>
        private string RemoteFolder;
        private string RemoteFolderId;

        public GDriveFolderBrowser(g2sConfigViewModel g2sCVM, GDriveModel gdM, TreeView tv)
        {
            InitializeComponent();
            Topmost = true;
            _g2sCVM = g2sCVM;
            _gdM = gdM;
            _tv = tv;

            Grid.SetColumn(tv, 0);
            Grid.SetRow(tv, 0);
            Grid.SetColumnSpan(tv, 3);
            GDTD.Children.Add(tv);
            tv.Margin = new Thickness(6D, 6D, 6D, 0D);

            tv.SelectedItemChanged += tv_SelectedItemChanged;

            RemoteFolder = g2sCVM.RemotePath;
            RemoteFolderId = g2sCVM.RemoteFolderId;
        }

        private void tv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The node labelled with the shared-with-me resource string cannot be chosen or given
            // children. The header must equal that string exactly.
            if (((TreeViewItem)_tv.SelectedItem).Header.Equals(Properties.Resources.SharedWithMeLbl))
            {
                btnOK.IsEnabled = false;
                btnNewFolder.IsEnabled = false;
            }
            else
            {
                btnOK.IsEnabled = true;
                btnNewFolder.IsEnabled = true;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A new folder whose name is still being typed has no Drive ID yet and cannot be chosen.
            if (_tv.SelectedItem != null && ((TreeViewItem)_tv.SelectedItem).Tag != null)
            {
                exit = true;
                _g2sCVM.RemotePath = ((TreeViewItem)_tv.SelectedItem).Header.ToString();
                _g2sCVM.RemoteFolderId = ((TreeViewItem)_tv.SelectedItem).Tag.ToString();
                Close();
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            exit = true;
            _g2sCVM.RemotePath = RemoteFolder;
            _g2sCVM.RemoteFolderId = RemoteFolderId;
            Close();
        }

        private void btnNewFolder_Click(object sender, RoutedEventArgs e)
        {
            if (_tv.SelectedItem != null && ((TreeViewItem)_tv.SelectedItem).Tag != null)
            {
                ((TreeViewItem)_tv.SelectedItem).IsExpanded = true;

                // Captured now so the folder is created under the node selected at click time,
                // even if the selection changes before Return is pressed.
                string parentId = ((TreeViewItem)_tv.SelectedItem).Tag.ToString();
                TreeViewItem newItem = new TreeViewItem();
                TextBox tb = new TextBox { Text = Properties.Resources.NewFolderLbl };

                newItem.Header = tb;
                tb.PreviewKeyDown += (o, ei) =>
                {
                    if (ei.Key.Equals(System.Windows.Input.Key.Return))
                    {
                        // Swapping the TextBox for plain text ends editing, and setting Tag to the
                        // new ID makes the node selectable by OK.
                        newItem.Header = tb.Text;
                        newItem.Tag = createFolder(parentId, newItem.Header.ToString(), _g2sCVM.CNWFolder);
                    }
                };
                tb.Focus();
                tb.SelectionStart = 0;
                tb.SelectionLength = tb.Text.Length;

                if (!((TreeViewItem)_tv.SelectedItem).Header.Equals(Properties.Resources.SharedWithMeLbl))
                {
                    ((TreeViewItem)_tv.SelectedItem).Items.Add(newItem);
                    newItem.Focus();
                }
            }
        }

        /// <summary>
        /// Inserts a folder with a single parent through the Drive service stored for cnwPath, then
        /// writes its name and ID to the view model and returns the ID. Execute blocks the calling
        /// UI thread until Drive responds.
        /// </summary>
        public string createFolder(string parentId, string folderName, string cnwPath)
        {
            Google.Apis.Drive.v2.Data.File newDirectory = new Google.Apis.Drive.v2.Data.File();
            newDirectory.Title = folderName;
            newDirectory.Parents = new List<ParentReference>() { new ParentReference() { Id = parentId } };
            newDirectory.MimeType = googleFolderMIMEType;

            Google.Apis.Drive.v2.Data.File response = _gdM.gDriveObject[cnwPath].service.Files.Insert(newDirectory).Execute();

            _g2sCVM.RemotePath = folderName;
            _g2sCVM.RemoteFolderId = response.Id;
            return response.Id;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!exit)
            {
                // Reached when the window is closed without OK or Cancel, for example from the
                // title bar.
                _g2sCVM.RemotePath = "";
                _g2sCVM.RemoteFolderId = "";
            }
        }
    }
}
