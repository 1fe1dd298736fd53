/*
 * Shows a tree of directories and .dtx files rooted at one folder and raises FileSelected when a
 * file node is double-clicked. LoadDirectory builds the root node and expands it to load the first
 * level. It then starts a watcher over the folder and all its subfolders. Creations, deletions and
 * renames are marshalled to the UI thread, where the parent folder's node in the loaded tree is
 * found by path and its children reloaded. Changes inside folders that have no node in the tree
 * are not reflected.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DTXEditor.Source.CustomControl
{
    public partial class FileListControl : UserControl
    {
        public event EventHandler<FileItem>? FileSelected;

        public ObservableCollection<FileItem> FileItems { get; set; }
        private FileSystemWatcher? _watcher;

        public FileListControl()
        {
            InitializeComponent();
            FileItems = new ObservableCollection<FileItem>();
            DataContext = this;
        }

        public void LoadDirectory(string path)
        {
            FileItems.Clear();
            if (Directory.Exists(path))
            {
                DirectoryInfo dirInfo = new(path);
                var rootItem = new FileItem(dirInfo);
                // Setting IsExpanded runs LoadChildren, so the root's first level is read from
                // disk right away.
                rootItem.IsExpanded = true;
                FileItems.Add(rootItem);

                // 开启监视
                EnableWatcher(path);
            }
            else
            {
                MessageBox.Show("目录不存在：" + path, "打开文件失败", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 双击文件事件处理 打开.dtx与.dtx.bak文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileTreeView_MouseDoubleClick(object? sender, MouseButtonEventArgs? e)
        {
            // Directory nodes are ignored, so only file nodes are passed to FileSelected
            // subscribers.
            if (FileTreeView.SelectedItem is not FileItem selectedItem ||
                selectedItem.IsDirectory) return;
            FileSelected?.Invoke(this, selectedItem);
        }

        /// <summary>
        /// 开启对指定路径的FileSystemWatcher
        /// </summary>
        /// <param name="path">指定文件监视目录</param>
        private void EnableWatcher(string path)
        {
            // The previous watcher is released before a new one is created, so only one is active
            // at a time.
            _watcher?.Dispose();

            _watcher = new FileSystemWatcher
            {
                Path = path,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
                // Every name, so that folders are seen too; the refresh shows only folders and
                // .dtx files.
                Filter = "*.*",
                IncludeSubdirectories = true
            };

            _watcher.Created += OnWatcherChanged;
            _watcher.Deleted += OnWatcherChanged;
            _watcher.Renamed += OnWatcherChanged;

            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// 当文件创建、删除或重命名时，刷新FileItems
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWatcherChanged(object sender, FileSystemEventArgs e)
        {
            // Watcher events arrive on a background thread, and Invoke runs the tree update on the
            // UI thread that owns the bound collection.
            Dispatcher.Invoke(() =>
            {
                // 通过e.FullPath查找其所在的目录
                string? dirPath = Path.GetDirectoryName(e.FullPath);
                // For a rename, e.FullPath is the new path, so the folder that holds the new name
                // is the one reloaded.
                var dirItem = FindFileItem(dirPath);
                // 刷新该目录的子项
                if (dirItem is { IsDirectory: true })
                    dirItem.LoadChildren();
            });
        }

        /// <summary>
        /// 从FileItems集合中根据完整路径查找对应的FileItem实例
        /// </summary>
        /// <param name="path">目标完整路径</param>
        private FileItem? FindFileItem(string? path)
        {
            foreach (var item in FileItems)
            {
                var found = FindFileItemRecursive(item, path);
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// 递归辅助方法，用于深度遍历文件树
        /// </summary>
        /// <param name="current">当前遍历的FileItem节点</param>
        /// <param name="path">目标路径</param>
        private FileItem? FindFileItemRecursive(FileItem current, string? path)
        {
            // Paths match without regard to case. The search is depth first and stops at the first
            // match, walking only nodes already loaded.
            if (string.Equals(current.FullPath, path, StringComparison.OrdinalIgnoreCase))
                return current;
            foreach (var child in current.Children)
            {
                var result = FindFileItemRecursive(child, path);
                if (result != null) return result;
            }

            return null;
        }

        /// <summary>
        /// Releasing the watcher stops further change events from reaching this control.
        /// </summary>
        public void DisposeWatcher() => _watcher?.Dispose(); //释放监视器
    }
}
