// Stand-in for WinSCP's .NET assembly (WinSCPnet.dll): the session members the launcher calls,
// doing real FTP through FluentFTP instead of driving the WinSCP executable.
namespace WinSCP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FluentFTP;

    public enum Protocol
    {
        Ftp
    }

    public sealed class SessionOptions
    {
        public Protocol Protocol { get; set; }

        public string HostName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public int TimeoutInMilliseconds { get; set; }
    }

    public sealed class RemoteFileInfo
    {
        public string FullName { get; internal set; }

        public bool IsDirectory { get; internal set; }

        public long Length { get; internal set; }
    }

    public sealed class RemoteDirectoryInfo
    {
        public List<RemoteFileInfo> Files { get; internal set; }
    }

    public sealed class Session
    {
        private FtpClient client;

        /// <summary>Kept for the caller; no executable is run.</summary>
        public string ExecutablePath { get; set; }

        public bool DisableVersionCheck { get; set; }

        public void Open(SessionOptions options)
        {
            // Protocol is ignored and port 21 is always used, unlike WinSCP, which connects with
            // the protocol it is given.
            this.client = new FtpClient(options.HostName, options.UserName, options.Password, 21);
            this.client.Config.ConnectTimeout = options.TimeoutInMilliseconds;
            this.client.Config.ReadTimeout = options.TimeoutInMilliseconds;
            this.client.Config.DataConnectionConnectTimeout = options.TimeoutInMilliseconds;
            this.client.Config.DataConnectionReadTimeout = options.TimeoutInMilliseconds;
            this.client.Connect();
        }

        public RemoteDirectoryInfo ListDirectory(string path)
        {
            return new RemoteDirectoryInfo { Files = this.client.GetListing(path).Select(ToRemote).ToList() };
        }

        public RemoteFileInfo GetFileInfo(string path)
        {
            FtpListItem item = this.client.GetObjectInfo(path);
            if (item == null)
            {
                // WinSCP throws SessionRemoteException here; this stub throws
                // InvalidOperationException.
                throw new InvalidOperationException("No such file on the server: " + path);
            }

            return ToRemote(item);
        }

        public void Close()
        {
            this.client.Disconnect();
        }

        private static RemoteFileInfo ToRemote(FtpListItem item)
        {
            return new RemoteFileInfo { FullName = item.FullName, IsDirectory = item.Type == FtpObjectType.Directory, Length = item.Size };
        }
    }
}
