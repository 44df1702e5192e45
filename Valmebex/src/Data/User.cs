/*
 * Plain record of a user's sign-in identity and password, domain, FTP credentials and folder
 * settings; Folder and MoveFiles may be null when not set.
 */
using System;

namespace Valmebex.Data
{
    public class User
    {
        public string Username { get; set; }
        public Guid UserID { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string FTPUsername { get; set; }
        public string FTPPassword { get; set; }
        public int? Folder { get; set; }
        public bool? MoveFiles { get; set; }
        public int NumberOfChildFolders { get; set; }
    }
}
