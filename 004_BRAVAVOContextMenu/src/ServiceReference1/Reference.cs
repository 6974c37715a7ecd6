namespace BRAVAVOContextMenu.ServiceReference1
{
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CompositeType", Namespace="http://schemas.datacontract.org/2004/07/DataContractService")]
    [System.SerializableAttribute()]
    public partial class CompositeType : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool BoolValueField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StringValueField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool BoolValue {
            get {
                return this.BoolValueField;
            }
            set {
                if ((this.BoolValueField.Equals(value) != true)) {
                    this.BoolValueField = value;
                    this.RaisePropertyChanged("BoolValue");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StringValue {
            get {
                return this.StringValueField;
            }
            set {
                if ((object.ReferenceEquals(this.StringValueField, value) != true)) {
                    this.StringValueField = value;
                    this.RaisePropertyChanged("StringValue");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}


namespace BRAVAVOContextMenu.ServiceReference1
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.IDesktopService")]
    public interface IDesktopService
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/DisplayKeyManagementWindow", ReplyAction="http://tempuri.org/IDesktopService/DisplayKeyManagementWindowResponse")]
        void DisplayKeyManagementWindow();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/DisplayKeyManagementWindow", ReplyAction="http://tempuri.org/IDesktopService/DisplayKeyManagementWindowResponse")]
        System.Threading.Tasks.Task DisplayKeyManagementWindowAsync();

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDesktopService/SignEncrypt", ReplyAction = "http://tempuri.org/IDesktopService/SignEncryptResponse")]
        void SignEncrypt(string[] listOfFiles);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IDesktopService/SignEncrypt", ReplyAction = "http://tempuri.org/IDesktopService/SignEncryptResponse")]
        System.Threading.Tasks.Task SignEncryptAsync(string[] listOfFiles);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/Encrypt", ReplyAction="http://tempuri.org/IDesktopService/EncryptResponse")]
        void Encrypt(string[] listOfFiles);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/Encrypt", ReplyAction="http://tempuri.org/IDesktopService/EncryptResponse")]
        System.Threading.Tasks.Task EncryptAsync(string[] listOfFiles);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/Decrypt", ReplyAction="http://tempuri.org/IDesktopService/DecryptResponse")]
        void Decrypt(string[] listOfFiles);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/Decrypt", ReplyAction="http://tempuri.org/IDesktopService/DecryptResponse")]
        System.Threading.Tasks.Task DecryptAsync(string[] listOfFiles);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/Sign", ReplyAction="http://tempuri.org/IDesktopService/SignResponse")]
        void Sign(string[] listOfFiles);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/Sign", ReplyAction="http://tempuri.org/IDesktopService/SignResponse")]
        System.Threading.Tasks.Task SignAsync(string[] listOfFiles);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/Verify", ReplyAction="http://tempuri.org/IDesktopService/VerifyResponse")]
        void Verify(string[] listOfFiles);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/Verify", ReplyAction="http://tempuri.org/IDesktopService/VerifyResponse")]
        System.Threading.Tasks.Task VerifyAsync(string[] listOfFiles);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/ImportKeys", ReplyAction="http://tempuri.org/IDesktopService/ImportKeysResponse")]
        void ImportKeys(string[] listOfFiles);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/ImportKeys", ReplyAction="http://tempuri.org/IDesktopService/ImportKeysResponse")]
        System.Threading.Tasks.Task ImportKeysAsync(string[] listOfFiles);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/GetDataUsingDataContract", ReplyAction="http://tempuri.org/IDesktopService/GetDataUsingDataContractResponse")]
        CompositeType GetDataUsingDataContract(CompositeType composite);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDesktopService/GetDataUsingDataContract", ReplyAction="http://tempuri.org/IDesktopService/GetDataUsingDataContractResponse")]
        System.Threading.Tasks.Task<CompositeType> GetDataUsingDataContractAsync(CompositeType composite);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IDesktopServiceChannel : BRAVAVOContextMenu.ServiceReference1.IDesktopService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DesktopServiceClient : System.ServiceModel.ClientBase<BRAVAVOContextMenu.ServiceReference1.IDesktopService>, BRAVAVOContextMenu.ServiceReference1.IDesktopService {
        
        public DesktopServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void DisplayKeyManagementWindow() {
            base.Channel.DisplayKeyManagementWindow();
        }
        
        public System.Threading.Tasks.Task DisplayKeyManagementWindowAsync() {
            return base.Channel.DisplayKeyManagementWindowAsync();
        }
        
        public void SignEncrypt(string[] listOfFiles) {
            base.Channel.SignEncrypt(listOfFiles);
        }
        
        public System.Threading.Tasks.Task SignEncryptAsync(string[] listOfFiles) {
            return base.Channel.SignEncryptAsync(listOfFiles);
        }
        
        public void Encrypt(string[] listOfFiles) {
            base.Channel.Encrypt(listOfFiles);
        }
        
        public System.Threading.Tasks.Task EncryptAsync(string[] listOfFiles) {
            return base.Channel.EncryptAsync(listOfFiles);
        }
        
        public void Decrypt(string[] listOfFiles) {
            base.Channel.Decrypt(listOfFiles);
        }
        
        public System.Threading.Tasks.Task DecryptAsync(string[] listOfFiles) {
            return base.Channel.DecryptAsync(listOfFiles);
        }
        
        public void Sign(string[] listOfFiles) {
            base.Channel.Sign(listOfFiles);
        }
        
        public System.Threading.Tasks.Task SignAsync(string[] listOfFiles) {
            return base.Channel.SignAsync(listOfFiles);
        }
        
        public void Verify(string[] listOfFiles) {
            base.Channel.Verify(listOfFiles);
        }
        
        public System.Threading.Tasks.Task VerifyAsync(string[] listOfFiles) {
            return base.Channel.VerifyAsync(listOfFiles);
        }
        
        public void ImportKeys(string[] listOfFiles) {
            base.Channel.ImportKeys(listOfFiles);
        }
        
        public System.Threading.Tasks.Task ImportKeysAsync(string[] listOfFiles) {
            return base.Channel.ImportKeysAsync(listOfFiles);
        }
        
        public BRAVAVOContextMenu.ServiceReference1.CompositeType GetDataUsingDataContract(BRAVAVOContextMenu.ServiceReference1.CompositeType composite) {
            return base.Channel.GetDataUsingDataContract(composite);
        }
        
        public System.Threading.Tasks.Task<BRAVAVOContextMenu.ServiceReference1.CompositeType> GetDataUsingDataContractAsync(BRAVAVOContextMenu.ServiceReference1.CompositeType composite) {
            return base.Channel.GetDataUsingDataContractAsync(composite);
        }
    }
}
