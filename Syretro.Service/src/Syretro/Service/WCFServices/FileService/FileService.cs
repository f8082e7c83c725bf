/*
 * Runs encrypt and decrypt jobs through a worker object and totals the size of files and
 * directories, reporting both to subscribed callback channels. Each crypt or decrypt request
 * replaces the worker and hooks its five events to handlers that forward to every subscriber,
 * dropping any subscriber whose callback throws. Size requests count plain files on the calling
 * thread, then scan each directory on a background task. Those tasks share one cancellation token,
 * which the next request cancels under the same lock that resets the total. The instance lock
 * guards the channel map, the token swap and the running total.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Syretro.Common.Logging;
using Syretro.Common.WCFClients.FileService.EventArguments;
using Syretro.Common.WCFClients.FileService.Model;
using Syretro.Common.WCFServiceInterfaces.FileService;

namespace Syretro.Service.WCFServices.FileService {
	/// <summary>
	/// Each client session gets its own instance, and its operations may run at the same time, so
	/// shared state is taken under lock(this).
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class FileService : IFileService {
		/// <summary>
		/// Percent from the first progress event of a job; it is not updated later, so the speed
		/// estimate averages over the whole run.
		/// </summary>
		private double _lastPercentage;
		private CryptWorker _fileManager;
		private long _calculatedSize = 0;
		private CancellationTokenSource _cancellationTokenSource;
		/// <summary>
		/// MinValue means no progress event has arrived yet for the current worker.
		/// </summary>
		private DateTime _startTime = DateTime.MinValue;

		/// <summary>
		/// Keyed by subscriber id; callbacks are made while holding the lock, so subscribe and
		/// unsubscribe wait until a delivery finishes.
		/// </summary>
		private Dictionary<string, IFileServiceCallback> _Channels = new Dictionary<string, IFileServiceCallback>();

		public FileService() {
		}

		/// <summary>
		/// Only the field is replaced, so stop calls made afterwards reach the new worker;
		/// resetting _startTime restarts the time-left estimate.
		/// </summary>
		private void ResetFileManager() {
			_fileManager = new CryptWorker();
			_startTime = DateTime.MinValue;
			_fileManager.ProgressChanged += fileManager_ProgressChanged;
			_fileManager.ProcessStarted += fileManager_ProcessStarted;
			_fileManager.ErrorOccured += fileManager_ErrorOccured;
			_fileManager.ProcessFinished += fileManager_ProcessFinished;
			_fileManager.SpecialEvent += fileManager_SpecialEvent;
		}

		public bool SubscribeToChanges(string subscriberId) {
			lock(this) {
				try {
					// Throws if there is no operation context or callback channel, which turns
					// into a false result; reusing an id replaces its channel.
					IFileServiceCallback callback = OperationContext.Current.GetCallbackChannel<IFileServiceCallback>();
					_Channels[subscriberId] = callback;
				}
				catch {
					return false;
				}

				return true;
			}
		}

		public void UnsubscribeFromChanges(string subscriberId) {
			lock(this) {
				_Channels.Remove(subscriberId);
			}
		}

		public void CryptEntries(List<string> entriesList, IconPreview preview, string password,
		                         string hint) {
			ResetFileManager();

			_fileManager.CryptEntries(entriesList, preview, password, hint);
		}

		public void StopCryptProcess() {
			if (_fileManager != null) {
				_fileManager.StopCryptProcess();
			}
		}

		public void Decrypt(string file, string pass) {
			ResetFileManager();

			_fileManager.Decrypt(file, pass);
		}

		public void StopDecryptProcess() {
			if (_fileManager != null) {
				_fileManager.StopDecryptProcess();
			}
		}

		/// <summary>
		/// Deletes recursively; any error is ignored and the call returns normally.
		/// </summary>
		public void DeleteDirectory(string path) {
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			try {
				directoryInfo.Delete(true);
			}
			catch {

			}
		}

		public void GetItemsSize(List<string> entriesList) {
			lock(this) {
				_calculatedSize = 0;

				// Cancelling and replacing the token under the lock means a running scan sees
				// cancellation before it can add to the new total.
				CancelCalculation();
				_cancellationTokenSource = new CancellationTokenSource();
			}

			// An empty list reports 0 here and again at the report below.
			if (entriesList.Count == 0) {
				_calculatedSize = 0;
				DoCalculatedSizeChanged(0);
			}

            // Plain files are summed and reported first; paths that exist as neither file nor
            // directory are skipped.
            foreach (var file in entriesList) {
                if (System.IO.File.Exists(file)) {
					_calculatedSize += new FileInfo(file).Length;
                }
			}

			DoCalculatedSizeChanged(_calculatedSize);

            // Each directory gets its own background scan, so the call returns before directory
            // sizes are known.
            foreach (var directory in entriesList) {
                if (System.IO.Directory.Exists(directory)) {
					ScanDirectory(directory);
                }
			}
		}

		public bool IsFileCrypted(string file) {
			//Queries keep the worker of a running job, so that its stop still reaches it
			if (_fileManager == null) {
				ResetFileManager();
			}

			return _fileManager.IsFileCrypted(file);
		}

		public string GetHint(string file) {
			if (_fileManager == null) {
				ResetFileManager();
			}

			return _fileManager.GetHint(file);
		}

		private void DoProcessStarted(string filePath) {
			lock(this) {
                // Keys are copied because removing a failed channel while enumerating the
                // dictionary itself would throw.
                var channelKeys = new List<string>(_Channels.Keys);
                for (var i = 0; i < channelKeys.Count; i++) {
					try {
                        _Channels[channelKeys[i]].OnProcessStarted(filePath);
					}
					catch {
                        _Channels.Remove(channelKeys[i]);
					}
				}
			}
		}

		private void DoProcessFinished(bool wasCancelled) {
			lock(this) {
                var channelKeys = new List<string>(_Channels.Keys);
				for (var i = 0; i < channelKeys.Count; i++) {
					try {
						_Channels[channelKeys[i]].OnProcessFinished(wasCancelled);
					}
					catch {
						_Channels.Remove(channelKeys[i]);
					}
				}
			}
		}

		private void DoProgressChanged(double percentageValue, TimeSpan timeLeft) {
			lock(this) {
                var channelKeys = new List<string>(_Channels.Keys);
                for (var i = 0; i < channelKeys.Count; i++) {
					try {
						_Channels[channelKeys[i]].OnProgressChanged(percentageValue, timeLeft);
					}
					catch {
						_Channels.Remove(channelKeys[i]);
					}
				}
			}
		}

		private void DoCalculatedSizeChanged(long calculatedSize) {

			lock(this) {
                var channelKeys = new List<string>(_Channels.Keys);
                for (var i = 0; i < channelKeys.Count; i++) {
					try {
                        _Channels[channelKeys[i]].OnCalculatedSizeChanged(calculatedSize);
					}
					catch {
						_Channels.Remove(channelKeys[i]);
					}
				}
			}
		}

		private void DoErrorOccured(Tuple<string, string> errorTuple) {
			lock(this) {
                var channelKeys = new List<string>(_Channels.Keys);
                for (var i = 0; i < channelKeys.Count; i++) {
					try {
						_Channels[channelKeys[i]].OnErrorOccured(errorTuple);
					}
					catch {
						_Channels.Remove(channelKeys[i]);
					}
				}
			}
		}

		private void DoSpecialEvent(Tuple<string, string> eventTuple) {
			lock(this) {
                var channelKeys = new List<string>(_Channels.Keys);
                for (var i = 0; i < channelKeys.Count; i++) {
					try {
						_Channels[channelKeys[i]].OnSpecialEvent(eventTuple);
					}
					catch {
						_Channels.Remove(channelKeys[i]);
					}
				}
			}
		}

		/// <summary>
		/// Used by Calculate, which runs under the lock in CalculateDirectorySize.
		/// </summary>
		private long CalculatedSize {
			get { return _calculatedSize; }
			set {
				_calculatedSize = value;
			}
		}

		private void ScanDirectory(string directory) {
			//Prepare the task to be run; every scan of one request shares the request's token
			var cancellationToken = _cancellationTokenSource.Token;

			TaskFactory taskFactory = new TaskFactory();

			// Passing the token lets the factory skip starting the task if the request was already
			// cancelled.
			Task calculationSizeTask = taskFactory.StartNew(() => CalculateDirectorySize(directory, cancellationToken), cancellationToken);

			// This second task only waits so that a failed or cancelled scan is logged rather than
			// left unobserved.
			taskFactory.StartNew(() => WaitForCalculation(calculationSizeTask));
		}

		private void CancelCalculation() {
			//At the beginning, cancel the last calculation being made
			if (_cancellationTokenSource != null) {
				try {
					// Cancel comes before Dispose so tasks still holding the old token see the
					// request.
					_cancellationTokenSource.Cancel();
					_cancellationTokenSource.Dispose();
				}
				catch {
					//We don´t check for exceptions because this is not a critical operation
				}
			}
		}

		/// <summary>
		/// Walks the tree breadth-first with a queue, reporting the running total after each
		/// directory's files are added.
		/// </summary>
		private void CalculateDirectorySize(string directory, CancellationToken cancellationToken) {
			//It runs until no more directories are detected
			Queue<string> directoriesQueue = new Queue<string>();
			directoriesQueue.Enqueue(directory);

			while (directoriesQueue.Count > 0) {
				// Throwing ends the task as cancelled; WaitForCalculation then logs the resulting
				// exception.
				cancellationToken.ThrowIfCancellationRequested();

				if (cancellationToken.IsCancellationRequested) {
					return;
				}

				directory = directoriesQueue.Dequeue();

				try {
                    foreach (var subDir in Directory.GetDirectories(directory)) {
						DirectoryInfo directoryInfo = new DirectoryInfo(subDir);

						//If the current FileSistemInfo is a Sim Link, we don´t want to take it into account.
						if (!directoryInfo.Attributes.HasFlag(FileAttributes.ReparsePoint)) {
							directoriesQueue.Enqueue(subDir);
						}
					}
				}
				catch (Exception exception) {
					// A directory that cannot be listed, such as one denied access, contributes no
					// subdirectories, but its files are still tried below.
					Console.Error.WriteLine(exception);
				}

                string[] files = null;
				try {
					files = Directory.GetFiles(directory);
				}
				catch (Exception exception) {
					Console.Error.WriteLine(exception);
				}

				if (files != null) {
					//A cancelled scan adds nothing more: the next request resets the total under the same lock
					lock(this) {
						if (cancellationToken.IsCancellationRequested) {
							return;
						}

						// Files that cannot be read are skipped by Calculate, so the total can be
						// lower than the real size.
						files.ToList().ForEach(Calculate);

						DoCalculatedSizeChanged(_calculatedSize);
					}
				}
			}
		}

		public IconPreview GetPreview(string file, string pass) {
			if (_fileManager == null) {
				ResetFileManager();
			}

			return _fileManager.GetPreview(file, pass);
		}

		private void fileManager_ProgressChanged(object sender, Syretro.Common.WCFClients.FileService.EventArguments.ProgressChangedEventArgs e) {
			// Events above 100 percent are ignored.
			if (e.Percent <= 100) {
				if (_startTime == DateTime.MinValue) {
					_startTime = DateTime.Now;
					// The first event only sets the baseline and reports no time left.
					_lastPercentage = e.Percent;

					DoProgressChanged(e.Percent, new TimeSpan());
					return;
				}
				else {
                    var percentage = e.Percent - _lastPercentage;
					var span = DateTime.Now - _startTime;

					// No elapsed time or no progress since the baseline gives no speed, so zero
					// time left is sent.
					if (span.TotalMilliseconds == 0 || percentage == 0) {
						DoProgressChanged(e.Percent, TimeSpan.FromSeconds(0));
						return;
					}

                    // Example: baseline 10%, now 30% after 4000 ms gives 20/4000 = 0.005 %/ms, so
                    // (100-30)/0.005 = 14000 ms, sent as 14 s.
                    var percSpeed = percentage / span.TotalMilliseconds;

					var msLeft = (100 - e.Percent) / percSpeed;

					// Estimates of three seconds or less are sent as zero.
					if (msLeft <= 3000) {
						DoProgressChanged(e.Percent, new TimeSpan());
					}
					else {
						DoProgressChanged(e.Percent, TimeSpan.FromMilliseconds(msLeft));
					}
				}
			}
		}

		private void fileManager_ProcessStarted(object sender, Syretro.Common.Helpers.EventArgs<string> e) {
			DoProcessStarted(e.Parameter);
		}

		private void fileManager_ErrorOccured(object sender, Syretro.Common.Helpers.EventArgs<Tuple<string, string>> e) {
			DoErrorOccured(e.Parameter);
		}

		private void fileManager_ProcessFinished(object sender, Syretro.Common.Helpers.EventArgs<bool> e) {
			DoProcessFinished(e.Parameter);
		}

		private void fileManager_SpecialEvent(object sender, Syretro.Common.Helpers.EventArgs<Tuple<string, string>> e) {
			DoSpecialEvent(e.Parameter);
		}

		/// <summary>
		/// Exceptions from the scan task surface here through Wait and are only logged.
		/// </summary>
		private void WaitForCalculation(Task calculationSizeTask) {
			try {
				calculationSizeTask.Wait();
			}
			catch (Exception exception) {
				Logger.Log(string.Format("FileService: There was an exception: {0}", exception));
			}
		}

		/// <summary>
		/// Adds one file's length to the running total; a file that vanished or cannot be read is
		/// written to the error stream and skipped.
		/// </summary>
		private void Calculate(string file) {
			try {
				CalculatedSize += new FileInfo(file).Length;
			}
			catch (Exception exception) {
				Console.Error.WriteLine(exception);
			}
		}
	}
}
