// Stand-in for the host platform's FTP transfer steps of a stimulus profile.
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusProfileDefinitionApi
{
    public abstract class FtpStep : ActionStep
    {
        private bool enableProxy;
        private string filter, proxyUserName, proxyPassword, proxyURL;
        private int proxyPort;

        [PropertyUIDisplay("FTP.EnableProxy"), OPVValueChange]
        public bool EnableProxy
        {
            get { return this.enableProxy; }
            set { this.Set(ref this.enableProxy, value); }
        }

        [PropertyUIDisplay("FTP.Filter")]
        public string Filter
        {
            get { return this.filter; }
            set { this.Set(ref this.filter, value); }
        }

        [PropertyUIDisplay("FTP.ProxyURL")]
        public string ProxyURL
        {
            get { return this.proxyURL; }
            set { this.Set(ref this.proxyURL, value); }
        }

        [PropertyUIDisplay("FTP.ProxyPort")]
        public int ProxyPort
        {
            get { return this.proxyPort; }
            set { this.Set(ref this.proxyPort, value); }
        }

        [PropertyUIDisplay("FTP.ProxyUserName")]
        public string ProxyUserName
        {
            get { return this.proxyUserName; }
            set { this.Set(ref this.proxyUserName, value); }
        }

        [PropertyUIDisplay("FTP.ProxyPassword")]
        public string ProxyPassword
        {
            get { return this.proxyPassword; }
            set { this.Set(ref this.proxyPassword, value); }
        }
    }

    public class FTPUpload : FtpStep
    {
        private string source;
        private bool sourceIsFolder;

        public string Source
        {
            get { return this.source; }
            set { this.Set(ref this.source, value); }
        }

        [PropertyUIDisplay("FTPUpload.SourceIsFolder"), OPVValueChange]
        public bool SourceIsFolder
        {
            get { return this.sourceIsFolder; }
            set { this.Set(ref this.sourceIsFolder, value); }
        }
    }

    public class FTPDownload : FtpStep
    {
        private bool serverURLIsFolder;

        [PropertyUIDisplay("FTPDownload.ServerURLIsFolder"), OPVValueChange]
        public bool ServerURLIsFolder
        {
            get { return this.serverURLIsFolder; }
            set { this.Set(ref this.serverURLIsFolder, value); }
        }
    }
}
