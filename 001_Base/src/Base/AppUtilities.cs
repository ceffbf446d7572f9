/*
 * Helpers for a WPF desktop application. They search the visual and logical trees, split and join
 * path strings without touching the disk, and format file sizes. They also bring a DataGrid row
 * into view, focus its first cell, and fade elements in or out. Other helpers find the application
 * registered for a file extension in the Windows registry and compare or copy streams. Nearly all
 * are stateless static methods. The exception is SetFocusRowItem, which stays subscribed to the
 * grid's generator until the row container exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Base
{
    using System.IO;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public static class AppUtilities
    {
        /// <summary>
        /// Depth-first, pre-order search below obj, so the first match in tree order wins; obj
        /// itself is never tested. A matching child's own descendants are not searched. Returns
        /// null when nothing matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
        /// <summary>
        /// Appends matches to the caller's list in tree order and does not descend into a matching
        /// element. A null child stops the scan of the remaining siblings at that level.
        /// </summary>
        public static void FindVisualChilds<T>(DependencyObject obj, List<T> list) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child == null) return;
                if (child is T)
                {
                    list.Add(child as T);
                }
                else
                {
                    FindVisualChilds(child, list);
                }
            }
        }
        /// <summary>
        /// Same search as FindVisualChild but over the logical tree, which also reaches content
        /// that has no visual yet. Non-DependencyObject children such as plain string content are
        /// skipped.
        /// </summary>
        public static T FindChild<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj == null) return null;
            foreach (object c in LogicalTreeHelper.GetChildren(obj))
            {
                if (c != null && c is DependencyObject)
                {
                    if (((DependencyObject)c) is T)
                        return ((DependencyObject)c) as T;

                    var childOfChild = AppUtilities.FindChild<T>(c as DependencyObject);
                    if (childOfChild != null) return childOfChild;
                }
            }

            return null;
        }
        /// <summary>
        /// Logical-tree counterpart of FindVisualChilds. Meeting a null or non-DependencyObject
        /// child ends the scan of that level's remaining siblings.
        /// </summary>
        public static void FindChilds<T>(DependencyObject obj, List<T> list) where T : DependencyObject
        {
            if (obj == null) return;
            foreach (object c in LogicalTreeHelper.GetChildren(obj))
            {
                if (c == null || !(c is DependencyObject))
                {
                    return;
                }
                if (c is T)
                {
                    list.Add(c as T);
                }
                else
                {
                    AppUtilities.FindChilds<T>(c as DependencyObject, list);
                }
            }
        }
        /// <summary>
        /// Computed once when the class is initialized: the number of public fields on
        /// RecordProperty, minus one.
        /// </summary>
        public static int descCount { get; set; } = typeof(RecordProperty).GetFields().Count() - 1;

        /// <summary>
        /// Walks upward one parent at a time. VisualTreeHelper.GetParent throws for objects that
        /// are not a Visual, so the logical parent is used instead. If both fail, or the root is
        /// reached, the result is null; a null input therefore also yields null.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject parent=null;
            try
            {
                parent = VisualTreeHelper.GetParent(obj);
            }
            catch
            {
                try
                {
                    parent = LogicalTreeHelper.GetParent(obj);
                }
                catch
                {

                }
            }
            if (parent == null) return null;
            if (parent is T)
            {
                return (T)parent;
            }
            else
            {
                return FindVisualParent<T>(parent);
            }
        }
        /// <summary>
        /// For each object, only its first descendant ScrollViewer is scrolled; objects without one
        /// are ignored.
        /// </summary>
        public static void ScrollToHome(params DependencyObject[] param)
        {
            foreach (DependencyObject obj in param)
            {
                var scrollViewer = FindVisualChild<ScrollViewer>(obj);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToHome();
                }
            }
        }
        /// <summary>
        /// Strips every leading and trailing backslash and slash; null stays null.
        /// </summary>
        public static string TrimSeparator(this string str)
        {
            return str?.Trim(new char[] { '\\', '/' });
        }
        /// <summary>
        /// Unlike TrimSeparator, this and TrimPoint throw on null input.
        /// </summary>
        public static string TrimEndPoint(this string str)
        {
            return str.TrimEnd(new char[] { '.' });
        }
        public static string TrimPoint(this string str)
        {
            return str.Trim(new char[] { '.' });
        }
        /// <summary>
        /// Always joins with a backslash, whichever separator the inputs used. Example: "C:\a\" and
        /// "/b" give "C:\a\b". An empty side returns the other side unchanged.
        /// </summary>
        public static string CombinePath(string s1, string s2)
        {
            string rs = null;
            if (string.IsNullOrEmpty(s1))
                rs = s2;
            else if (string.IsNullOrEmpty(s2))
                rs = s1;
            else
                rs = s1.TrimEnd(new char[] { '\\', '/' }) + "\\" + s2.TrimStart(new char[] { '\\', '/' });
            return rs;
        }
        /// <summary>
        /// Purely textual: "a/b/c.txt" gives "a/b", and a name without separators gives "". No
        /// trailing separator is kept.
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            int p = path.LastIndexOfAny(new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });
            if (p == -1) return "";
            return path.Substring(0, p);
        }
        /// <summary>
        /// Scans backwards and stops at the first separator, so only a dot in the last path segment
        /// counts. "x.tar.gz" gives ".gz" and "dir.v1/file" gives "". The result includes the dot.
        /// </summary>
        public static string GetExtension(string fname)
        {
            if (string.IsNullOrEmpty(fname)) return "";
            for (int i = fname.Length - 1; i >= 0; i--)
            {
                Char c = fname[i];
                if (c == '.') return fname.Substring(i, fname.Length - i);
                if (c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar)
                    break;
            }
            return "";
        }
        /// <summary>
        /// A path ending in a separator has no file name and gives "".
        /// </summary>
        public static string GetFileName(string fname)
        {
            if (string.IsNullOrEmpty(fname)) return "";
            int p = fname.LastIndexOfAny(new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });
            if (p == -1)
                return fname;
            if (p == fname.Length - 1) return "";
            return fname.Substring(p + 1);
        }
        /// <summary>
        /// Sizes up to 1024*1024 bytes inclusive are shown in kilobytes, and up to 1024^3 in
        /// megabytes. Larger sizes are shown in gigabytes. Example: 1536 bytes becomes 1.5, which
        /// the integer-only format rounds to whole kilobytes.
        /// </summary>
        public static string sizeToStringConvert(long size, bool showzero = false)
        {
            if (size == 0) return (showzero) ? "0" : "";
            if (size <= 1024 * 1024)
            { double size2 = (double)size / 1024; return size2.ToString("### ###") + " kb"; }
            else if (size <= 1024 * 1024 * 1024)
            { double size2 = (double)size / (1024 * 1024); return size2.ToString("### ###.#") + " Mb"; }
            else
            { double size2 = (double)size / (1024 * 1024 * 1024); return size2.ToString("### ###.##") + " GB"; }
        }
        /// <summary>
        /// Cuts at the first dot, not the last, so "dir/a.b.c" gives "a". GetExtension, by
        /// contrast, returns ".c".
        /// </summary>
        public static string GetFileNameWithoutExtension(this string fname)
        {
            string fileName = GetFileName(fname);
            if (string.IsNullOrEmpty(fileName)) return "";
            int i = fileName.IndexOf('.');
            if (i == -1) return fileName;
            return fileName.Substring(0, i);
        }
        /// <summary>
        /// Passes straight through to ZipNet.removeInvalidChars.
        /// </summary>
        public static string removeInvalidChars(string filename, bool IsDirectory)
        {
            return ZipNet.removeInvalidChars(filename, IsDirectory);
        }
        /// <summary>
        /// Case-insensitive through ToLower. This gives the same result as IsZipExt.
        /// </summary>
        public static bool HasZipExt(string fname)
        {

            var ext = AppUtilities.GetExtension(fname).ToLower();
            return (ext == ".zip");
        }
        /// <summary>
        /// Only the final extension is checked, so "x.tar.gz" yields ".gz" and returns false.
        /// </summary>
        public static bool IsAnyArchiveExt(string fname)
        {
            var ext = AppUtilities.GetExtension(fname).ToLower();
            var list = new List<string>() { ".zip", ".rar", ".7z",".cbr", ".tar",".tgz"};
            return list.Contains(ext);
        }
        public static bool IsZipExt(string fname)
        {

            var ext = AppUtilities.GetExtension(fname).ToLower();
            return (ext == ".zip");
        }
        /// <summary>
        /// Returns the cell at the column index within rowContainer, or null. The cell presenter
        /// exists only after the row template is applied, so ApplyTemplate is forced once. With
        /// virtualization the cell may not be generated; the grid is then scrolled to that row and
        /// column and the lookup is retried once.
        /// </summary>
        public static DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = AppUtilities.FindVisualChild<DataGridCellsPresenter>(rowContainer);
                if (presenter == null)
                {
                    rowContainer.ApplyTemplate();
                    presenter = AppUtilities.FindVisualChild<DataGridCellsPresenter>(rowContainer);
                }
                if (presenter != null)
                {
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    if (cell == null)
                    {
                        //now try to bring into view and retreive the cell
                        if (dataGrid.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                        {
                            // The column index must be within dataGrid.Columns, or this indexer
                            // throws.
                            dataGrid.ScrollIntoView(rowContainer.Item, dataGrid.Columns[column]);
                        }

                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }
                    return cell;
                }
            }
            return null;
        }
        /// <summary>
        /// ItemsSource must be castable to IEnumerable&lt;object&gt;. An index at or past the item
        /// count throws when the list is indexed; negative indexes are ignored.
        /// </summary>
        public static void SetFocusRowIndex(DataGrid datagrid, int index)
        {
            if (index < 0) return;
            var list = new List<object>((IEnumerable<object>)datagrid.ItemsSource);
            SetFocusRowItem(datagrid, list[index]);
        }
        /// <summary>
        /// The handler runs once immediately and then on each StatusChanged event until the row
        /// container exists. While the container is missing it only scrolls the item into view,
        /// which makes the generator create it and raise StatusChanged again. The returned row is
        /// whatever the first synchronous run found, so it is null when the row had to be scrolled
        /// in first.
        /// </summary>
        public static DataGridRow SetFocusRowItem(DataGrid datagrid, object item)
        {
            if (datagrid == null) return null;
            if (item == null) return null;
            DataGridRow row = null;
            EventHandler handler = null;
            handler = new EventHandler(delegate
            {
                row = datagrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row == null && datagrid.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    try
                    {
                        datagrid.ScrollIntoView(item);
                    }
                    catch (Exception)
                    {

                    }
                    return;
                }
                datagrid.ItemContainerGenerator.StatusChanged -= handler; // remove handler, whether the cell is found or not
                // Column 0 is the cell that receives focus. If row is still null, GetCell returns
                // null and nothing is selected.
                var cell = AppUtilities.GetCell(datagrid, row, 0);
                if (cell == null) return;
                datagrid.SelectedItem = row.Item;
                cell.Focus();
                cell.IsSelected = true;
            });

            datagrid.ItemContainerGenerator.StatusChanged += handler;
            handler.Invoke(null, null);
            return row;
        }
        /// <summary>
        /// The list is enumerated twice, once for Count and once for the loop. Example: ["a", " b
        /// "] gives "a, b". Each item is trimmed and no separator follows the last one; a null item
        /// adds only its separator.
        /// </summary>
        public static string MergeStrings(this IEnumerable<string> list, string separator = ", ", bool reverse = false)
        {
            if (list == null) return "";
            StringBuilder sb = new StringBuilder();
            var count = list.Count() - 1;
            int i = 0;
            foreach (string l in list)
            {
                sb.Append(l?.Trim() + ((i++ >= count) ? "" : separator));
            }
            return sb.ToString().Trim();
        }
        /// <summary>
        /// Writes the bitmap as a PNG into config.TempDir and opens it with the shell's default
        /// handler. The file name comes from the entry assembly, so each call overwrites the same
        /// file. Every exception is swallowed, so a failure shows nothing.
        /// </summary>
        public static void showImage(System.Windows.Media.Imaging.BitmapSource bmp)
        {
            try
            {
                System.Windows.Media.Imaging.PngBitmapEncoder pngEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                var bf = System.Windows.Media.Imaging.BitmapFrame.Create(bmp);
                pngEncoder.Frames.Add(bf);
                string tempFilePath = config.TempDir + "\\" + GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".png";
                using (var fileStream = System.IO.File.Create(tempFilePath))
                {
                    pngEncoder.Save(fileStream);
                    fileStream.Close();
                }
                Process process = new Process();
                // Exited is raised only with this set, and it removes the temporary file.
                process.EnableRaisingEvents = true;
                process.StartInfo.UseShellExecute = true;
                process.Exited += new EventHandler(delegate
                {
                    try
                    {
                        File.Delete(tempFilePath);
                    }
                    catch { }
                });
                process.StartInfo.FileName = tempFilePath;
                process.Start();

            }
            catch
            {

            }
        }

        /// <summary>
        /// Removing any running opacity animation first makes Opacity report the base value again,
        /// and the fade-out starts from that value. Showing always runs from 0 to 1 in 200 ms.
        /// Hiding scales its duration by the base opacity: at 0.5 it takes 100 ms.
        /// </summary>
        public static void AnimationOpacity(FrameworkElement elem, bool show)
        {
            if (elem == null) return;
            elem.BeginAnimation(FrameworkElement.OpacityProperty, null);
            var animation = new DoubleAnimation { From = elem.Opacity };
            var speed = 200d;
            if (show)
            {
                animation.From = 0.0;
                animation.To = 1.0;
                animation.Duration = TimeSpan.FromMilliseconds(speed);
            }
            else
            {
                animation.To = 0.0;
                animation.Duration = TimeSpan.FromMilliseconds(((double)(elem.Opacity)) * speed);
            }
            elem.BeginAnimation(FrameworkElement.OpacityProperty, animation);
        }

        /// <summary>
        /// Two registry hops under HKEY_CLASSES_ROOT: the extension's default value is a ProgID,
        /// whose shell\open\command default holds a command line. Only the executable part is kept.
        /// For "\"C:\x\app.exe\" \"%1\"" the result is C:\x\app.exe; an unquoted command is cut at
        /// its first space.
        /// </summary>
        public static bool TryGetRegisteredApplication(string @extension, out string registeredApp)
        {
            string progId = GetClassesRootKeyDefaultValue(@extension);

            if (progId == null)
            {
                registeredApp = null;
                return false;
            }

            string appPath = GetClassesRootKeyDefaultValue(String.Join("\\", new string[] { progId, "shell", "open", "command" }));

            if (appPath == null)
            {
                registeredApp = null;
                return false;
            }

            if (appPath.StartsWith("\""))
            {
                appPath = appPath.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries)[0];
            }
            else
            {
                appPath = appPath.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries)[0];
            }

            registeredApp = appPath;
            return true;
        }

        /// <summary>
        /// Returns null when the key or its default (unnamed) value is missing. The key handle is
        /// disposed before returning.
        /// </summary>
        public static string GetClassesRootKeyDefaultValue(string keyPath)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(keyPath))
            {
                if (key == null)
                    return null;

                object defaultValue = key.GetValue(null);

                if (defaultValue == null)
                    return null;

                return defaultValue.ToString();
            }
        }

        /// <summary>
        /// Tries three sources in order: the per-user UserChoice ProgID, then the class
        /// registration through TryGetRegisteredApplication, then the first entry of OpenWithList's
        /// MRUList. Any exception is swallowed, leaving appname and path as set so far, possibly
        /// null.
        /// </summary>
        public static void getSystemAss(string ext, out string appname, out string path)
        {
            appname = path = null;

            try
            {
                Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("software\\microsoft\\windows\\currentversion\\explorer\\fileexts\\" + ext + "\\UserChoice");
                bool userChoice = false;
                if (rkey != null)
                {
                    var s = (rkey.GetValue("Progid")?.ToString());
                    if (s != null)
                    {
                        var i = s.IndexOf('\\');
                        if (i >= 0)
                        {
                            // A ProgID like "Applications\foo.exe" keeps only the part after the
                            // first backslash.
                            appname = s.Substring(i + 1, s.Length - i - 1);
                        }
                        else
                        {
                            appname = s;
                        }
                        userChoice = true;
                    }
                }
                if (!userChoice)
                {
                    if (TryGetRegisteredApplication(ext, out path))
                    {
                        // Here appname and path are both the executable path, and the HKCR command
                        // lookup below is skipped.
                        appname = path;
                        return;
                    }
                    rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("software\\microsoft\\windows\\currentversion\\explorer\\fileexts\\" + ext + "\\OpenWithList");
                    if (rkey == null)
                        // no keys at all present...
                        return;
                    object o = rkey.GetValue("MRUList");
                    if (o != null)
                    {
                        // The first character of MRUList names the value that holds the most
                        // recently used application.
                        char c = o.ToString()[0];
                        string n = c.ToString();
                        o = rkey.GetValue(n);
                        appname = o?.ToString();
                    }
                    if (string.IsNullOrEmpty(appname)) return;
                }
                var xappname = GetFileNameWithoutExtension(appname) + "\\shell\\open\\command";
                string fname = appname + "\\shell\\open\\command";
                // The command key may be registered under the bare name, with or without its
                // extension, and optionally below "applications". The first key that exists is
                // used.
                string[] s2 = new string[] { xappname, fname, "applications\\" + fname, "applications\\" + xappname };
                rkey = null;
                foreach (var s in s2)
                {
                    rkey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(s);
                    if (rkey != null) break;
                }
                if (rkey != null && rkey.GetValueNames().Count() > 0)
                {
                    // Takes the first listed value, not the trimmed executable. Unlike
                    // TryGetRegisteredApplication, the path is the raw stored string, which may
                    // include arguments.
                    path = (rkey.GetValue(rkey.GetValueNames()[0]))?.ToString();
                }

            }
            catch (Exception)
            {
                
            }
            
        }
  
        /// <summary>
        /// Requires a seekable stream. Only the length and the first 2000 bytes are compared, so
        /// equal-length data that differs later counts as equal. The file is closed and st is
        /// rewound to 0 afterwards; an unopenable file gives false.
        /// </summary>
        public static bool EqualsFiles(Stream st, string fname)
        {
            if (st == null) return false;
            FileStream fst;
            bool result = true;
            try
            {
                fst = File.OpenRead(fname);
            }
            catch
            {
                return false;
            }
            if (fst.Length != st.Length)
            {
                fst.Close();
                return false;
            }
            var len = fst.Length;
            var le = (len > 2000) ? 2000 : len;
            fst.Position = 0;
            st.Position = 0;
            //check first memory bytes
            for (int i = 0; i < le; i++)
            {
                if (fst.ReadByte() != st.ReadByte())
                {
                    result = false;
                    break;
                }
            }
            st.Position = 0;
            fst.Close();

            return result;
        }
        /// <summary>Opens a file to read it, letting others read and write it meanwhile.</summary>
        public static FileStream File_OpenRead(string path) => new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        /// <summary>
        /// Consumes the source: it is rewound when seekable, copied into a new MemoryStream, then
        /// disposed. The caller owns the returned stream, which is positioned at 0. If copying
        /// throws, the source is not disposed and the possibly partial copy is returned.
        /// </summary>
        public static MemoryStream copyFromStream(this Stream source)
        {
            try
            {
                source.Position = 0;
            }
            catch
            {
            }
            var st = new MemoryStream();
            try
            {
                source.CopyTo(st);
                source.Dispose();
                st.Position = 0;
            }
            catch
            {

            }

            return st;

        }

    }

}
