/*
 * Keeps a list of file paths and shows preview images for up to three of them through IconForFile1
 * to IconForFile3, with change notifications. The three paths are taken in order from a rotating
 * start index, wrapping around the list. Adding or removing paths, or calling
 * IncreaseFirstFileIndex, reruns RefreshIconsForFile under a lock. That method reuses images from
 * a per-path cache or builds new ones, and a Reset empties both the cache and the slots. Size
 * follows the file service's SizeChanged event and is updated on the application dispatcher.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using Syretro.Common;
using Syretro.Common.Collections;
using Syretro.Common.Helpers;
using Syretro.Common.Helpers.UI;
using Syretro.Common.WCFClients.FileService;
using Syretro.Converters;
using DrawingIcon = System.Drawing.Icon;
using DrawingImage = System.Drawing.Image;
using DrawingBitmap = System.Drawing.Bitmap;
using System.Windows.Interop;
using System.IO;
using Point = System.Drawing.Point;
using DrawingRectangle = System.Drawing.Rectangle;
using System.Windows.Media;

#endregion

namespace Syretro.Controls.FilesViewer
{
	public class FilesDisplayList : ObservableList<string>, INotifyPropertyChanged
	{
		#region Properties

		#region Size

		private long _size;

		public long Size
		{
			get { return _size; }
			set
			{
				if (_size != value)
				{
					_size = value;
					RaisePropertyChanged("Size");
				}
			}
		}

		#endregion

		#region IconForFile1

		/// <summary>
		/// Each IconForFileN property reads and writes slot N-1 of _iconsForFile.
		/// RefreshIconsForFile also writes those slots directly and then raises the matching
		/// property name itself.
		/// </summary>
		public BitmapSource IconForFile1
		{
			get { return _iconsForFile[0]; }
			set
			{
				if (_iconsForFile[0] != value)
				{
					_iconsForFile[0] = value;
					RaisePropertyChanged("IconForFile1");
				}
			}
		}

		#endregion

		#region IconForFile2

		public BitmapSource IconForFile2
		{
			get { return _iconsForFile[1]; }
			set
			{
				if (_iconsForFile[1] != value)
				{
					_iconsForFile[1] = value;
					RaisePropertyChanged("IconForFile2");
				}
			}
		}

		#endregion

		#region IconForFile3

		public BitmapSource IconForFile3
		{
			get { return _iconsForFile[2]; }
			set
			{
				if (_iconsForFile[2] != value)
				{
					_iconsForFile[2] = value;
					RaisePropertyChanged("IconForFile3");
				}
			}
		}

		#endregion

		#endregion

		#region Construction

		/// <summary>
		/// Images are keyed by the exact path string and stay cached until a Reset, so removing a
		/// path does not drop its image.
		/// </summary>
		private readonly Dictionary<string, BitmapSource> _cache = new Dictionary<string, BitmapSource>(128);
		private readonly int _filesCount = 3;
		/// <summary>
		/// This is the list position of the path shown in slot 0; GetCycleIndex keeps it in range.
		/// </summary>
		private int _indexOfFirstFilePath;
		private readonly BitmapSource[] _iconsForFile;
		private readonly object _thisLockFilesDisplayList = new object();

		public FilesDisplayList()
		{
			_iconsForFile = new BitmapSource[_filesCount];
			
			// Collection changes drive the icon refresh. The size handler calls Size's setter
			// through Dispatcher.Invoke, so the setter and its notification run on the UI thread.
			// That handler captures this list, so FileServiceHelper.Current keeps the list
			// referenced.
			CollectionChanged += OnCollectionChanged;

			// add size change event
			FileServiceHelper.Current.SizeChanged += (sender, e) => Application.Current.Dispatcher.Invoke(new Action(() => Size = e.Parameter));;
		}

		#endregion

		#region Event handlers

		private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					{
						RefreshIconsForFile(e.NewStartingIndex);

						break;
					}
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					{
						RefreshIconsForFile(e.OldStartingIndex);

						break;
					}
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					{
						// Once the cache is emptied, any path added later is loaded again. Each
						// non-empty slot is cleared and its property change is raised.
						_cache.Clear();

						for (var i = 0; i < _filesCount; i++)
						{
							if (_iconsForFile[i] != null)
							{
								_iconsForFile[i] = null;
								RaisePropertyChanged("IconForFile" + (i + 1));
							}
						}

						break;
					}
			}

			// This notification is raised after every action, including Move and Replace, which
			// otherwise leave the icons unchanged.
			RaisePropertyChanged("IsEmpty");
		}

		#endregion

		#region Methods

		/// <summary>
		/// Refreshes icons for files.
		/// </summary>
		/// <param name="startingIndex">Index of a starting item in the file paths list.</param>
		private void RefreshIconsForFile(int startingIndex)
		{
			// Fills slots 0 to 2 starting at _indexOfFirstFilePath and wraps with GetCycleIndex.
			// It stops if the list is empty or the index comes back to the first one. For example,
			// with 2 paths and start 1, slots 0 and 1 get paths 1 and 0; slot 2 would be path 1
			// again, so the loop ends and the final loop below clears slot 2.
			lock (_thisLockFilesDisplayList)
			{
				var first = true;
				int currentStartingIndex = 0;

				for (int i = 0; i < _filesCount; i++)
				{
					var index = GetCycleIndex((_indexOfFirstFilePath + i));

					// For an empty list GetCycleIndex returns 0, which fails this check, so
					// nothing is loaded.
					if (index < 0 || index >= Count)
					{
						break;
					}
					if (!first && currentStartingIndex == index)
					{
						break;
					}
					if (first)
					{
						currentStartingIndex = index;
						first = false;
					}

					BitmapSource bitmapSource = null;

					// A cached image is reused without reading the file again, and the slot is
					// notified only if it held a different image.
					if (_cache.TryGetValue(this[index], out bitmapSource))
					{
						if (_iconsForFile[i] != bitmapSource)
						{
							_iconsForFile[i] = bitmapSource;
							RaisePropertyChanged("IconForFile" + (i + 1));
						}
					}
					else
					{
						try
						{
							int maxSize = 256; 							

							int ratioOfKnownDpi = DPIAwareImageSourceConverter.GetKnownDpiRatio(
								ScreenParametersHelper.GetCurrentDpi().Horizontal * maxSize / 96);
							
							if (ratioOfKnownDpi != 1)
							{
								maxSize = 256;
							}

							// Files with these extensions, compared in lower case, are decoded
							// directly and scaled to fit 256 by 256. Any other path, including a
							// folder, gets a shell thumbnail on Windows 7 or later and a large
							// shell icon on earlier versions.
							if (Path.GetExtension(this[index]).ToLower() == ".bmp" || 
								Path.GetExtension(this[index]).ToLower() == ".jpg" || 
								Path.GetExtension(this[index]).ToLower() == ".png" ||
								Path.GetExtension(this[index]).ToLower() == ".gif" ||
								Path.GetExtension(this[index]).ToLower() == ".jpeg" ||
								Path.GetExtension(this[index]).ToLower() == ".tif")
							{
								DrawingImage img = DrawingImage.FromFile(this[index]);
								DrawingImage fixedImg = PresentationImageHelper.FixedSize(img, maxSize, maxSize);
								DrawingBitmap fixedBmp = new DrawingBitmap(fixedImg);

								// The GDI bitmap handle is released with DeleteObject after the
								// BitmapSource is built, and the three System.Drawing objects are
								// then disposed.
								IntPtr hBitmap = fixedBmp.GetHbitmap();
								bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
								NativeCodeHelper.DeleteObject(hBitmap);
								fixedBmp.Dispose();
								fixedImg.Dispose();
								img.Dispose();
							}
							else
							{
								if (SystemInfo.OsVersion >= OsVersion.Windows7)
								{
									DrawingBitmap thumbnail = WindowsThumbnailProvider.GetThumbnail(this[index], maxSize, maxSize, ThumbnailOptions.ThumbnailOnly);

									IntPtr hBitmap = thumbnail.GetHbitmap();
									bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
									NativeCodeHelper.DeleteObject(hBitmap);
									thumbnail.Dispose();
								}
								else
								{
									DrawingIcon icon = IconHelper.GetIcon(this[index], Directory.Exists(this[index]), Common.Helpers.IconSize.Large, FolderType.Generic);
									bitmapSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(maxSize, maxSize));
									icon.Dispose();
								}
							}

							// Fixing of icon for video files
							if (Path.HasExtension(this[index]))
							{
								// A path whose extension ends in ".avi", with exactly that case,
								// shows the packaged tumbler.jpg resource instead of the image
								// just built.
								if (Path.GetExtension(this[index]).EndsWith(".avi"))
								{
									string path = @"/Syretro;component/Resources/tumbler.jpg";
									bitmapSource = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
								}
							}

							// Freezing makes the image read-only, which lets threads other than
							// the one that created it use it.
							if (bitmapSource.CanFreeze)
							{
								bitmapSource.Freeze();
							}

							// Only images that were built successfully are cached, so a path that
							// failed is tried again on the next refresh.
							_cache.Add(this[index], bitmapSource);
							_iconsForFile[i] = bitmapSource;
							RaisePropertyChanged("IconForFile" + (i + 1));
						}
						catch
						{
							// On any failure, such as a missing or unreadable file, this slot is
							// left empty instead of keeping the previous path's image.
							if (_iconsForFile[i] != null)
							{
								_iconsForFile[i] = null;
								RaisePropertyChanged("IconForFile" + (i + 1));
							}
						}
					}
				}

				// When there are fewer than three paths, the slots past the end of the list are
				// cleared; for example, with one path, slots 1 and 2 are cleared.
				for (var i = Count; i < _filesCount; i++)
				{
					if (_iconsForFile[i] != null)
					{
						_iconsForFile[i] = null;
						RaisePropertyChanged("IconForFile" + (i + 1));
					}
				}
			}
		}

		/// <summary>
		/// Gets position of item in cycled list.
		/// </summary>
		/// <param name="plainIndex">Index of item in plain collection.</param>
		public int GetCycleIndex(int plainIndex)
		{
			// Zero or one item always maps to 0; otherwise the index wraps, so 7 with 5 items
			// gives 2. A negative input gives a negative result.
			if (Count <= 1)
			{
				return 0;
			}

			return plainIndex % Count;
		}

		/// <summary>
		/// Increases index of the first file.
		/// </summary>
		public void IncreaseFirstFileIndex()
		{
			// Advancing from the last path wraps to the start, so 3 with 4 items becomes 0. The
			// slots are then rebuilt for the new window, mostly from the cache.
			_indexOfFirstFilePath = GetCycleIndex(_indexOfFirstFilePath + 1);

			RefreshIconsForFile(_indexOfFirstFilePath);
		}

		#endregion

		#region INotifyPropertyChanged

		public void RaisePropertyChanged(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
