using Valmebex.Communications.FTP.Storage;
using System;
using System.Collections.Generic;

namespace Valmebex.Communications.FTP.Commands
{
    /// <summary>
    /// Encapsulates the MLSD command
    /// The command is used to retrieve the list of files and directories at the current working directory of the FTP server
    /// </summary>
    sealed class MLSD : FtpDataCommand
    {
        /// <summary>
        /// Creates a new instance of <see cref="MLSD"/> command
        /// </summary>
        /// <param name="folder">Folder from which to retrieve the list</param>
        public MLSD(string folder) : base("MLSD", FtpDataType.Read, FtpCodes.FileStatusOK, FtpCodes.DataConnectionAlreadyOpen)
        {
            m_Parameters = folder;
        }
        protected override void OnParse(FtpReply reply)
        {
            base.OnParse(reply);
        }


        /// <summary>
        /// Turns the raw MLSD listing text into storage objects, one per non-empty CRLF line.
        /// </summary>
        public static IEnumerable<TStorageType> ParseDataResponse<TStorageType>(string directory, string data, FtpClientSettings settings) where TStorageType : FtpStorage
        {
            List<TStorageType> finalStorages = new List<TStorageType>();

            string[] splitData = data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            TStorageType temp_storageItem;
            //Parse directories & files
            foreach (string item in splitData)
            {
                // TStorageType must have a public constructor that takes the settings object, or
                // CreateInstance throws at run time.
                temp_storageItem = (TStorageType)Activator.CreateInstance(typeof(TStorageType), settings);
                // Lines that Parse rejects are dropped silently, so the result may hold fewer
                // items than the listing had lines.
                if (temp_storageItem.Parse(item, directory, FtpStorage.ParseType.MLSD))
                {
                    finalStorages.Add(temp_storageItem);
                }
            }

            return finalStorages;
        }
    }
}
