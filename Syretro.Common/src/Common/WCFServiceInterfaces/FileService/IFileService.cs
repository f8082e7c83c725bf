/*
 * Duplex WCF contract for encrypting, decrypting and inspecting files; the service calls clients
 * back through IFileServiceCallback, so clients need a duplex-capable binding. CryptEntries,
 * Decrypt, DeleteDirectory, GetItemsSize and the two stop calls are one-way and return nothing to
 * the caller, which leaves progress and results to the callback contract. IsFileCrypted, GetHint,
 * GetPreview and the two subscription calls block until the service replies.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Syretro.Common.WCFClients.FileService.Model;

namespace Syretro.Common.WCFServiceInterfaces.FileService
{
    [ServiceContract(
        Namespace = "http://services.contracts.zenmelio.com/syretro",
        Name = "IFileService",
        CallbackContract = typeof(IFileServiceCallback))]
    public interface IFileService
    {
        [OperationContract(Name = "SubscribeToChanges")]
        bool SubscribeToChanges(string subscriberId);

        [OperationContract(Name = "UnsubscribeFromChanges")]
        void UnsubscribeFromChanges(string subscriberId);

        [OperationContract(Name = "CryptEntries", IsOneWay = true)]
        void CryptEntries(List<string> entriesList, IconPreview preivew, string password, string hint);

        [OperationContract(Name = "StopCryptProcess", IsOneWay = true)]
        void StopCryptProcess();

        [OperationContract(Name = "Decrypt", IsOneWay = true)]
        void Decrypt(string file, string pass);

        [OperationContract(Name = "StopDecryptProcess", IsOneWay = true)]
        void StopDecryptProcess();

        [OperationContract(Name = "DeleteDirectory", IsOneWay = true)]
        void DeleteDirectory(string path);

        /// <summary>
        /// The wire operation name is GetUsbStickSize, so a client built from the contract metadata
        /// must use that name, not GetItemsSize.
        /// </summary>
        [OperationContract(Name = "GetUsbStickSize", IsOneWay = true)]
        void GetItemsSize(List<string> entriesList);

        [OperationContract(Name = "IsFileCrypted")]
        bool IsFileCrypted(string file);

        [OperationContract(Name = "GetHint")]
        string GetHint(string file);

        [OperationContract(Name = "GetPreview")]
        IconPreview GetPreview(string file, string pass);

    }
}
