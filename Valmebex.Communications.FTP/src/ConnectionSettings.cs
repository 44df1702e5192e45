/*
 * Extends the HTTP-capable FTP client settings with parent and child fields, and gives the class
 * its own copy and comparison behaviour. Both constructors start the object as a parent with no
 * children. Clone makes a memberwise copy that gets its own NetworkCredential, and Copy takes the
 * child fields plus the HTTP address and flag from another ConnectionSettings. Equals checks the
 * three child fields before deferring to the base comparison, and ConnectionSettingsComparer
 * routes collection comparisons through these overrides.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Valmebex.Communications.FTP.Http;

namespace Valmebex.Communications.FTP {
    public class ConnectionSettings : HttpFtpClientSettings {
        public bool IsParent { get; set; }
        public int ChildID { get; set; }
        public int NumberOfChildren { get; set; }

        public ConnectionSettings(string ftpAddress, Uri httpAddress, NetworkCredential credentials)
            : base(ftpAddress, httpAddress, credentials) {
            IsParent = true;
            // If we are creating a parentless connection it doesn't have childs
            this.ChildID = 0;
            this.NumberOfChildren = 0;
        }
        public ConnectionSettings(Uri ftpAddress, Uri httpAddress, NetworkCredential credentials)
            : base(ftpAddress, httpAddress, credentials) {
            IsParent = true; // If we are creating a parentless connection it doesn't have childs
            this.ChildID = 0;
            this.NumberOfChildren = 0;
        }
        public ConnectionSettings Clone() {
            // MemberwiseClone is shallow, so the copy would otherwise share one credential object
            // with the original.
            ConnectionSettings copy = (ConnectionSettings)this.MemberwiseClone();
            copy.Credentials = new NetworkCredential(this.Credentials.UserName, this.Credentials.Password, this.Credentials.Domain);
            return copy;
        }
        public override bool Equals(object obj) {
            if (obj is ConnectionSettings) {
                ConnectionSettings temp = obj as ConnectionSettings;
                // The base comparison runs only after all three child fields already match.
                return temp.ChildID == this.ChildID && temp.IsParent == this.IsParent && temp.NumberOfChildren == this.NumberOfChildren && base.Equals(obj);
            }
            // Objects that are not ConnectionSettings, null included, are left entirely to the
            // base comparison.
            return base.Equals(obj);
        }

        public override void Copy(FtpClientSettings a_CopyFrom) {
            base.Copy(a_CopyFrom);
            // When the source is only a base FtpClientSettings, the child fields and HTTP values
            // here keep their current values.
            if(a_CopyFrom is ConnectionSettings){
                this.IsParent = (a_CopyFrom as ConnectionSettings).IsParent;
                this.ChildID = (a_CopyFrom as ConnectionSettings).ChildID;
                this.NumberOfChildren = (a_CopyFrom as ConnectionSettings).NumberOfChildren;
                this.HttpUri = (a_CopyFrom as ConnectionSettings).HttpUri;
                this.UseHttp = (a_CopyFrom as ConnectionSettings).UseHttp;
            }
        }
    }

    public class ConnectionSettingsComparer : IEqualityComparer<ConnectionSettings> {
        #region IEqualityComparer<ConnectionSettings> Members

        public bool Equals(ConnectionSettings x, ConnectionSettings y) {
            // Delegates to the overrides, so comparisons inside SequenceEqual include the child
            // fields.
            return x.Equals(y);
        }

        public int GetHashCode(ConnectionSettings x) {
            return x.GetHashCode();
        }

        #endregion
    }
}
