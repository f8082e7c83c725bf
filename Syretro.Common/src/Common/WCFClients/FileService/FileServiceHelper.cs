/*
 * One shared instance, Current, wraps a duplex named-pipe channel to the file service. Every
 * public call goes through Channel, which reopens the channel on demand, so callers never open it
 * themselves. The service's callbacks arrive on the IFileServiceCallback methods and are re-raised
 * as the matching events, with this object as sender. The subscriber id is fixed for the instance,
 * so a rebuilt channel subscribes under the same id.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using Syretro.Common.Helpers;
using Syretro.Common.WCFClients.FileService.EventArguments;
using Syretro.Common.WCFClients.FileService.Model;
using Syretro.Common.WCFHelpers;
using Syretro.Common.WCFServiceInterfaces.FileService;

namespace Syretro.Common.WCFClients.FileService
{
    /// <summary>
    /// The client's duplex channel to the service's file service. Calls are forwarded as they are;
    /// the service's callbacks come back as events through the synchronization context of the
    /// thread that opened the channel, the UI thread in the client.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class FileServiceHelper : IFileServiceCallback
    {
        /// <summary>
        /// A single static instance, so every caller shares one channel and one subscription.
        /// </summary>
        private static readonly FileServiceHelper _current = new FileServiceHelper();
        /// <summary>
        /// Made once for this object; every subscription, including one after a reconnect, sends
        /// this same id.
        /// </summary>
        private readonly string _subscriberId = Guid.NewGuid().ToString();
        private DuplexChannelFactory<IFileService> _factory;
        private IFileService _channel;

        public static FileServiceHelper Current
        {
            get { return _current; }
        }

        public event EventHandler<EventArgs<string>> ProcessStarted;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<EventArgs<bool>> ProcessFinished;
        public event EventHandler<EventArgs<Tuple<string, string>>> ErrorOccured;
        public event EventHandler<EventArgs<Tuple<string, string>>> SpecialEvent;
        public event EventHandler<EventArgs<long>> SizeChanged;

        /// <summary>
        /// Opens the channel and subscribes to the service's events, unless an open channel
        /// exists; a faulted or closed one is replaced.
        /// </summary>
        public void EnsureClientOpened()
        {
            // Locking on the instance makes the state check and the rebuild one step, so two
            // threads that both find no open channel do not each build one.
            lock (this)
            {
                var communicationObject = _channel as ICommunicationObject;
                // A channel in any other state (null, Created, Faulted, Closed) falls through and
                // is rebuilt.
                if (communicationObject != null && communicationObject.State == CommunicationState.Opened)
                    return;
                // Abort is used because it does not throw on a faulted factory, where Close would;
                // it also tears down the old channel.
                if (_factory != null)
                    _factory.Abort();

                // The same settings as the service's host binding.
                var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                {
                    MaxConnections = 100,
                    ReaderQuotas = XmlDictionaryReaderQuotas.Max,
                    ReceiveTimeout = TimeSpan.FromHours(4),
                    CloseTimeout = TimeSpan.FromMinutes(10),
                    SendTimeout = TimeSpan.FromMinutes(10),
                    OpenTimeout = TimeSpan.FromMinutes(10),
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,
                    MaxBufferPoolSize = int.MaxValue
                };
                // The InstanceContext wraps this object, so the service's callbacks land on the
                // On... methods below.
                _factory = new DuplexChannelFactory<IFileService>(new InstanceContext(this), binding,
                    new EndpointAddress(WCFUri.GetFileServiceUri().FullAddress));
                _channel = _factory.CreateChannel();
                ((ICommunicationObject)_channel).Open();
                // Runs for every new channel, so each new connection is subscribed again under the
                // same id.
                _channel.SubscribeToChanges(_subscriberId);
            }
        }

        private IFileService Channel
        {
            get
            {
                // Every call goes through here, so a channel that is no longer open is replaced
                // before the call is sent; a call that fails partway is not retried.
                EnsureClientOpened();
                return _channel;
            }
        }

        public bool IsFileCrypted(string file)
        {
            return Channel.IsFileCrypted(file);
        }

        public string GetHint(string file)
        {
            return Channel.GetHint(file);
        }

        public IconPreview GetPreview(string file, string password)
        {
            return Channel.GetPreview(file, password);
        }

        /// <summary>
        /// Like CryptEntries and Decrypt, this returns nothing, so whatever the service reports
        /// about the work reaches this client only through the callback methods below.
        /// </summary>
        public void GetItemsSize(List<string> entriesList)
        {
            Channel.GetItemsSize(entriesList);
        }

        public void CryptEntries(List<string> entriesList, IconPreview preview, string password, string hint)
        {
            Channel.CryptEntries(entriesList, preview, password, hint);
        }

        public void StopCryptProcess()
        {
            Channel.StopCryptProcess();
        }

        public void Decrypt(string file, string password)
        {
            Channel.Decrypt(file, password);
        }

        public void StopDecryptProcess()
        {
            Channel.StopDecryptProcess();
        }

        public void DeleteDirectory(string path)
        {
            Channel.DeleteDirectory(path);
        }

        #region IFileServiceCallback

        public void OnProcessStarted(string tempLocation)
        {
            Raise(ProcessStarted, new EventArgs<string>(tempLocation));
        }

        public void OnProgressChanged(double percent, TimeSpan eta)
        {
            // Percent and eta are passed on unchanged; no range check happens here.
            Raise(ProgressChanged, new ProgressChangedEventArgs(percent, eta));
        }

        public void OnProcessFinished(bool result)
        {
            Raise(ProcessFinished, new EventArgs<bool>(result));
        }

        public void OnCalculatedSizeChanged(long size)
        {
            Raise(SizeChanged, new EventArgs<long>(size));
        }

        public void OnSpecialEvent(Tuple<string, string> args)
        {
            Raise(SpecialEvent, new EventArgs<Tuple<string, string>>(args));
        }

        public void OnErrorOccured(Tuple<string, string> args)
        {
            Raise(ErrorOccured, new EventArgs<Tuple<string, string>>(args));
        }

        #endregion

        /// <summary>
        /// The current delegate is passed in as an argument before the null test, so a handler
        /// removed on another thread between the test and the call cannot cause a call through
        /// null.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
                handler(this, args);
        }
    }
}
