using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Syretro.Common.Collections;
using Syretro.Common.Helpers;
using Xunit;

namespace Syretro.Tests.Client
{
    // The main window's WPF parts cannot load under Mono; these are the non-UI rules it rests on.
    public class MainWindowTests
    {
        // FilesDisplayList refreshes its icons from NewStartingIndex on Add and OldStartingIndex
        // on Remove, and drops its cache on Reset (Clear, before each new selection).
        [Fact]
        public void ObservableList_ReportsEachChangeWithItsIndex()
        {
            var list = new ObservableList<string>();
            var events = new List<NotifyCollectionChangedEventArgs>();
            list.CollectionChanged += (sender, e) => events.Add(e);

            list.Add("a");
            list.Add("b");
            list.Remove("a");
            list[0] = "c";
            list.Clear();

            Assert.Equal("Add Add Remove Replace Reset", string.Join(" ", events.Select(e => e.Action)));
            Assert.Equal(1, events[1].NewStartingIndex);
            Assert.Equal("b", events[1].NewItems[0]);
            Assert.Equal(0, events[2].OldStartingIndex);
            Assert.Equal("a", events[2].OldItems[0]);
            Assert.Empty(list);
        }

        // The free-space check reads the work folder, which need not exist yet; a path with no
        // drive letter goes to the service as it is.
        [Fact]
        public void DriveHelper_FreeSpaceOfAFolderNotYetMadeAndPathsKept()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Work");

            Assert.False(Directory.Exists(path));
            Assert.True(DriveHelper.GetFreeSpace(path) > 0);
            Assert.Equal(path, DriveHelper.GetRealPath(path));
        }
    }
}
