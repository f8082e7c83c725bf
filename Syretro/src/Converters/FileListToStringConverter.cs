/*
 * Turns a list of selected paths into a short caption for data binding. A single path shows its
 * name, and several paths show localized file and folder counts built by
 * PluralRule.GetFileFolderPluralForm. Binding is one-way, since ConvertBack throws.
 */
using Syretro.Controls.FilesViewer;
using Syretro.Localization;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;

namespace Syretro.Converters
{
    public class FileListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var currentList = (FilesDisplayList)value;
            if (currentList.Count == 0)
                return string.Empty;

            string res;
            if (currentList.Count == 1)
            {
                // An existing file loses its extension, while a folder or a path missing from disk
                // keeps its full last segment.
                res = File.Exists(currentList[0]) ? Path.GetFileNameWithoutExtension(currentList[0]) : Path.GetFileName(currentList[0]);
                // Names over 70 characters keep their first and last 30 characters with an
                // ellipsis between, so a 100-character name becomes 63 characters.
                if (res.Length <= 70)
                    return res;
                else
                    return res.Substring(0, 30) + "..." + res.Substring(res.Length - 30, 30);
            }
            else
            {
                // Each path is checked on disk, so a path that exists as neither a file nor a
                // folder falls into neither count.
                int fileCount = currentList.Count(el => File.Exists(el));
                int folderCount = currentList.Count(el => Directory.Exists(el));
                if (fileCount > 0 && folderCount > 0)
                    return string.Format(Texts.Current.FilesAndFolder,
                                       PluralRule.GetFileFolderPluralForm(fileCount, LocalizationTypes.File),
                                       PluralRule.GetFileFolderPluralForm(folderCount, LocalizationTypes.Folder));

                if (fileCount > 0)
                    return PluralRule.GetFileFolderPluralForm(fileCount, LocalizationTypes.File);

                // Reached when no files exist, including when no folders exist either, in which
                // case the result is the folder form for zero.
                return PluralRule.GetFileFolderPluralForm(folderCount, LocalizationTypes.Folder);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
