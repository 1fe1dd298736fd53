/*
 * Models a node of a lazily loaded file tree, either a directory or a file. A directory lists only
 * its subdirectories and .dtx files, compared without regard to case. At construction, a directory
 * with any qualifying entry gets a single child with an empty name, so the tree can show it as
 * expandable before it is read. Setting IsExpanded to true calls LoadChildren, which replaces that
 * child with real nodes. File system errors are swallowed, leaving the node with fewer or no
 * children.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;
using System.IO;
using System.Linq;

namespace DTXEditor.Source.CustomControl
{
    public class FileItem : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string FullPath { get; set; }

        public bool IsDirectory { get; set; }
        public ObservableCollection<FileItem> Children { get; set; }

        // 文件夹名称属性，若当前为目录则返回自己的名称；否则返回上级目录名称
        public string DirectoryName
        {
            get
            {
                if (IsDirectory)
                    return Name;
                try
                {
                    // For a file at "C:\songs\a.dtx" this returns "songs". Any exception,
                    // including a file with no parent directory, yields an empty string.
                    return new FileInfo(FullPath).Directory!.Name;
                }
                catch
                {
                    return "";
                }
            }
        }

        // 支持通知，以便在展开/折叠时加载子项
        private bool _isExpanded;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Children load only on a change to true, and every later re-expansion reloads
                // them from disk.
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    if (_isExpanded && IsDirectory)
                    {
                        LoadChildren();
                    }

                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public FileItem(FileSystemInfo info)
        {
            Name = info.Name;
            FullPath = info.FullName;
            IsDirectory = info is DirectoryInfo;
            Children = new ObservableCollection<FileItem>();

            // 增加占位符逻辑：如果节点为目录，则检查是否含有子项，并过滤出.dtx文件
            if (IsDirectory)
                try
                {
                    var dirInfo = new DirectoryInfo(FullPath);
                    // This reads only one directory level, and each child node repeats the check
                    // when it is built.
                    if (dirInfo.GetFileSystemInfos().Any(f =>
                            f is DirectoryInfo || f.Extension.Equals(".dtx", StringComparison.OrdinalIgnoreCase)))
                        Children.Add(new FileItem(new FileInfo("tempNode")) { Name = "" });
                }
                catch
                {
                }
        }

        /// <summary>
        /// 加载子目录和.dtx文件
        /// </summary>
        public void LoadChildren()
        {
            // Clearing first removes the empty-named child. If reading fails partway, the nodes
            // added before the failure remain.
            Children.Clear();
            if (IsDirectory)
            {
                try
                {
                    DirectoryInfo dirInfo = new(FullPath);
                    foreach (var info in dirInfo.GetFileSystemInfos())
                    {
                        // 加入这一步验证，仅添加子目录或后缀为.dtx的文件
                        if (info is DirectoryInfo ||
                            info.Extension.Equals(".dtx", StringComparison.OrdinalIgnoreCase))
                        {
                            Children.Add(new FileItem(info));
                        }
                    }
                }
                catch (Exception)
                {
                    // 忽略无权访问等异常
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
