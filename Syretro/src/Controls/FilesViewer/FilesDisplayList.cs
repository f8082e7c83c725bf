/*
 * Keeps an observable list of file paths and shows images for up to three of them through the
 * IconForFile1 to IconForFile3 slots. The slots start at a moving first index that wraps around
 * the list. Each add or remove refills the slots under a lock, and a reset empties the slots and
 * the path-to-image cache. Images are built once per path and then reused from the cache, and
 * IncreaseFirstFileIndex shifts the window by one file. Size follows the file service's
 * SizeChanged event and is always set on the application dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;
using Syretro.Common.Collections;
using Syretro.Common.Helpers;
using Syretro.Common.Helpers.UI;
using Syretro.Common.WCFClients.FileService;
using Syretro.Converters;

namespace Syretro.Controls.FilesViewer
{
    public class FilesDisplayList : ObservableList<string>, INotifyPropertyChanged
    {
        public FilesDisplayList()
            : base()
        {
            // iconsCountLimit is set by its field initializer before this body runs, so the array
            // has three slots, one for each IconForFile property.
            iconsForFiles = new BitmapSource[iconsCountLimit];
            this.CollectionChanged += FilesDisplayList_CollectionChanged;
            // Invoke runs the assignment synchronously on the application's dispatcher, so Size
            // and its change notification are always updated on that thread, whichever thread
            // raised the event.
            FileServiceHelper.Current.SizeChanged += new EventHandler<Syretro.Common.Helpers.EventArgs<long>>((s, e) => System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { Size = e.Parameter; }), null));
        }

        long totalSize;
        /// <summary>
        /// Total size as last reported by the file service; the notification is raised only when
        /// the value actually changes.
        /// </summary>
        public long Size
        {
            get
            {
                return totalSize;
            }
            set
            {
                if (totalSize != value)
                {
                    totalSize = value;
                    RaisePropertyChanged("Size");
                }
            }
        }
        #region icons
        /// <summary>
        /// Number of icon slots; the array, the reset loop, refreshIcons and its trailing clear
        /// loop all use this bound, while the three IconForFile properties are fixed to indices 0
        /// to 2.
        /// </summary>
        int iconsCountLimit = 3;

        System.Windows.Media.Imaging.BitmapSource[] iconsForFiles;

        /// <summary>
        /// Maps a file path to its built image, so shifting the window or re-adding a path reuses
        /// the image instead of reading the file again; it is emptied only on Reset.
        /// </summary>
        Dictionary<string, BitmapSource> bitmapsCache = new Dictionary<string, BitmapSource>(3);

        /// <summary>
        /// Each slot property compares by reference before raising, so assigning the same cached
        /// image twice sends no notification.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource IconForFile1
        {
            get
            {
                return iconsForFiles[0];
            }
            set
            {
                if (iconsForFiles[0] != value)
                {
                    iconsForFiles[0] = value;
                    RaisePropertyChanged("IconForFile1");
                }
            }
        }
        public System.Windows.Media.Imaging.BitmapSource IconForFile2
        {
            get
            {
                return iconsForFiles[1];
            }
            set
            {
                if (iconsForFiles[1] != value)
                {
                    iconsForFiles[1] = value;
                    RaisePropertyChanged("IconForFile2");
                }
            }
        }
        public System.Windows.Media.Imaging.BitmapSource IconForFile3
        {
            get
            {
                return iconsForFiles[2];
            }
            set
            {
                if (iconsForFiles[2] != value)
                {
                    iconsForFiles[2] = value;
                    RaisePropertyChanged("IconForFile3");
                }
            }
        }

        /// <summary>
        /// Add and Remove both refill the slots through refreshIcons; Replace and Move change no
        /// slot. Count is announced after every action so bindings on it refresh.
        /// </summary>
        void FilesDisplayList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    refreshIcons(e.NewStartingIndex);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    refreshIcons(e.OldStartingIndex);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // A reset drops every cached image and empties each slot, notifying only the
                    // slots that held an image.
                    bitmapsCache.Clear();
                    for (int i = 0; i < iconsCountLimit; i++)
                    {
                        if (iconsForFiles[i]!=null)
                        {
                            iconsForFiles[i]=null;
                            RaisePropertyChanged("IconForFile" + (i + 1));
                        }
                    }
                    break;
            }
            RaisePropertyChanged("Count");
        }

        /// <summary>
        /// Serializes refreshIcons, so collection changes and IncreaseFirstFileIndex calls cannot
        /// interleave their writes to the slots and the cache.
        /// </summary>
        object locker = new object();
        /// <summary>
        /// Fills slot i with the file at (currentIndex + i) modulo Count. With Count 2 and
        /// currentIndex 1, slot 1 gets file 1 and slot 2 gets file 0. At i = 2, index 1 comes round
        /// again, so the loop stops and leaves slot 3 to the clear loop below.
        /// </summary>
        void refreshIcons(int firstFileIndex)
        {
            lock (locker)
            {
                bool firstIndexRecorded = false;
                int firstIndexProcessed = -1;
                for (int i = 0; i < iconsCountLimit; i++)
                {
                    var nextFileIndex = GetCycleIndex(currentIndex + i);
                    // -1 means the list is empty: no slot is filled here, and the clear loop below
                    // empties all three.
                    if (nextFileIndex < 0)
                    {
                        break;
                    }
                    if (firstIndexRecorded && firstIndexProcessed == nextFileIndex)
                    {//without this check we would process the same file nmultiple times and update icons nmultiple times. 
                        break;
                    }
                    else
                    {
                        if (!firstIndexRecorded)
                        {
                            firstIndexProcessed = nextFileIndex;
                            firstIndexRecorded = true;
                        }
                    }
                    BitmapSource newIcon = null;
                    // A cached path reuses its image, and the slot is notified only if it held a
                    // different one.
                    if (bitmapsCache.TryGetValue(this[nextFileIndex], out newIcon))
                    {
                        if (iconsForFiles[i] != newIcon)
                        {
                            iconsForFiles[i] = newIcon;
                            RaisePropertyChanged("IconForFile" + (i + 1));
                        }
                    }

                    //we use thumbnail providder for HighDPI
                    else
                    {
                        try
                        {
                            // 128 pixels at 100 percent scaling, otherwise 256. At 144 DPI the
                            // value passed is 144 * 100 / 96 = 150, and unless the known ratio
                            // returned is 100, the larger size is used.
                            int thumbSize = 128;
                            var ratio = DPIAwareImageSourceConverter.GetKnownDpiRatio(ScreenParametersHelper.GetCurrentDpi().Horizontal * 100 / 96);
                            if (ratio != 100)
                            {
                                thumbSize = 256;
                            }
                                // Part 1: if jpg: use drawing Image: Image img =Image.FromFile
                                if ((Path.GetExtension(this[nextFileIndex]).ToLower() ==".jpg"
                                    || (Path.GetExtension(this[nextFileIndex]).ToLower() ==".png")
                                    || (Path.GetExtension(this[nextFileIndex]).ToLower() ==".jpeg")
                                    || (Path.GetExtension(this[nextFileIndex]).ToLower() ==".gif")
                                    || (Path.GetExtension(this[nextFileIndex]).ToLower() ==".bmp")
                                    || (Path.GetExtension(this[nextFileIndex]).ToLower() ==".ico")))
                                {
                                    {
                                        // Picture files are decoded directly and scaled to a
                                        // square thumbSize by thumbSize image.
                                        System.Drawing.Image img = System.Drawing.Image.FromFile(this[nextFileIndex]);
                                        System.Drawing.Image fixedImg = PresentationImageHelper.FixedSize(img, thumbSize, thumbSize);
                                        {// convert to bitmap source
                                            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(fixedImg);
                                            IntPtr hBitmap = bmp.GetHbitmap();
                                            newIcon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                                                                                  hBitmap,
                                                                                                  IntPtr.Zero,
                                                                                                  System.Windows.Int32Rect.Empty,
                                                                                                  System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                                            // The bitmap source holds its own copy: the GDI bitmap, the
                                            // images and the file they were read from are let go.
                                            NativeCodeHelper.DeleteObject(hBitmap);
                                            bmp.Dispose();
                                            fixedImg.Dispose();
                                            img.Dispose();
                                        }
                                        }
                                }
                                else if (SystemInfo.OsVersion > ReadableOSVersion.WindowsSeven)
                                {
                                    int width = thumbSize; int height = width;
                                    // On systems newer than Windows 7, other files use the shell
                                    // thumbnail at thumbSize; BiggerSizeOk lets the shell return
                                    // an image larger than requested.
                                    System.Drawing.Bitmap singleIcon = Syretro.Common.Helpers.WindowsThumbnailProvider.GetThumbnail(this[nextFileIndex],
                                            width,
                                            height,
                                            ThumbnailOptions.BiggerSizeOk);

                                    // As with pictures, the GDI handle from GetHbitmap is deleted
                                    // by hand once the bitmap source has been built from it.
                                    IntPtr hBitmap = singleIcon.GetHbitmap();
                                    newIcon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                                                                          hBitmap,
                                                                                          IntPtr.Zero,
                                                                                          System.Windows.Int32Rect.Empty,
                                                                                          System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                                    NativeCodeHelper.DeleteObject(hBitmap);
                                    singleIcon.Dispose();
                                }
                                else
                                {
                                    // Windows 7 and earlier fall back to the large shell icon. The
                                    // second argument is true for anything that is not an existing
                                    // directory, and the icon is scaled to thumbSize when
                                    // converted.
                                    var fileIcon = Syretro.Common.Helpers.IconHelper.GetIcon(this[nextFileIndex],
                                        !Directory.Exists(this[nextFileIndex]),
                                        IconSize.Large, Common.Helpers.FolderType.Closed);
                                    // https://docs.microsoft.com/en-us/dotnet/api/system.windows.interop.imaging.createbitmapsourcefromhicon
                                    newIcon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(fileIcon.Handle, System.Windows.Int32Rect.Empty,
                                        System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(thumbSize, thumbSize));
                                    fileIcon.Dispose();
                                }
                                //Part 1.5: if png: use png decoder.
                                if (Path.HasExtension(this[nextFileIndex]))
                                {
                                    // Only a lower-case .png ending matches here, and such files
                                    // show the packaged png-file asset in place of the image built
                                    // above.
                                    if (Path.GetExtension(this[nextFileIndex]).EndsWith(".png"))
                                    {
                                        string path = "pack://application:,,,/Assets/Images/png-file.png";
                                        newIcon = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
                                        
                                    }
                                }

                                //Freeze content for background use
                                if (newIcon.CanFreeze) newIcon.Freeze();
                            // Reached only after a cache miss, so Add never meets an existing key.
                            // If any step above throws, nothing is cached and the slot is emptied,
                            // so a later refresh tries the file again.
                            bitmapsCache.Add(this[nextFileIndex], newIcon);
                            // The new image is written without a comparison, so the slot is always
                            // notified after a cache miss.
                            iconsForFiles[i] = newIcon;
                            RaisePropertyChanged("IconForFile" + (i + 1));
                        }

                        catch (Exception)
                        {
                            // The slot must not go on showing the previous file's image.
                            if (iconsForFiles[i] != null)
                            {
                                iconsForFiles[i] = null;
                                RaisePropertyChanged("IconForFile" + (i + 1));
                            }
                        }
                    }
                }
                //clear others
                for (int i = Count; i < iconsCountLimit; i++)
                {
                    // Slots at or past Count have no distinct file to show; with Count 1, slots 2
                    // and 3 are emptied here. With Count 3 or more this loop does nothing.
                    if (iconsForFiles[i] != null)
                    {
                        iconsForFiles[i] = null;
                        RaisePropertyChanged("IconForFile" + (i + 1));
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns index within range of 0 to Count, where wounded values are cycled.
        /// This is done so list of files can be cycled in circle, and we ar always within defined array.
        /// </summary>
        public int GetCycleIndex(int plainIndex)
        {
            // With Count 3, plainIndex 4 gives 1; with an empty list it returns -1, which
            // refreshIcons treats as no file to show.
            return Count <= 0 ? -1 : plainIndex % Count;
        }

        #region Cycle
        /// <summary>
        /// Index of the file in the first slot; only IncreaseFirstFileIndex writes it. After
        /// removals it may be Count or more, but refreshIcons passes it through GetCycleIndex, so
        /// it still lands inside the list.
        /// </summary>
        int currentIndex = 0;
        public void IncreaseFirstFileIndex()
        {
            // Advances the first slot by one and wraps. With Count 3, index 2 becomes 0. An empty
            // list keeps 0, so files added later start from the first one.
            currentIndex = Math.Max(0, GetCycleIndex(currentIndex + 1));
            // Refilling at once shifts all three slots by one file, and files already seen are
            // taken from the cache.
            refreshIcons(currentIndex);
        }
        #endregion
        #region PropertyChanged declarations:
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; when nothing has subscribed, the call does
        /// nothing.
        /// </summary>
        public void RaisePropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
