using System.Diagnostics;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlTypes;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="ServiceSPSoap", Namespace="http://tempuri.org/")]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(MarshalByRefObject))]
public partial class ServiceSP : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    /// <remarks/>
    public ServiceSP() {
        string urlSetting = System.Configuration.ConfigurationManager.AppSettings["ServiceSP"];
        if ((urlSetting != null)) {
            this.Url = urlSetting;
        }
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetSysDBDataInDataset", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public bool GetSysDBDataInDataset(ref System.Data.DataSet dsRecord, string SQLStatement, string TableName, ref string errmsg) {
        object[] results = this.Invoke("GetSysDBDataInDataset", new object[] {
                    dsRecord,
                    SQLStatement,
                    TableName,
                    errmsg});
        dsRecord = ((System.Data.DataSet)(results[1]));
        errmsg = ((string)(results[2]));
        return ((bool)(results[0]));
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDataInDataset", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public bool GetDataInDataset(ref System.Data.DataSet dsRecord, string SQLStatement, SqlParameter[] Parameters, ref string errmsg) {
        object[] results = this.Invoke("GetDataInDataset", new object[] {
                    dsRecord,
                    SQLStatement,
                    Parameters,
                    errmsg});
        dsRecord = ((System.Data.DataSet)(results[1]));
        errmsg = ((string)(results[2]));
        return ((bool)(results[0]));
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetSysDBDataInXML", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public bool GetSysDBDataInXML(string SQLStatement, string TableName, ref string errmsg, string FileName) {
        object[] results = this.Invoke("GetSysDBDataInXML", new object[] {
                    SQLStatement,
                    TableName,
                    errmsg,
                    FileName});
        errmsg = ((string)(results[1]));
        return ((bool)(results[0]));
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SaveSysDBDatafromXMLFilter", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public bool SaveSysDBDatafromXMLFilter(string FileName, ref string errmsg, string filter, bool sync) {
        object[] results = this.Invoke("SaveSysDBDatafromXMLFilter", new object[] {
                    FileName,
                    errmsg,
                    filter,
                    sync});
        errmsg = ((string)(results[1]));
        return ((bool)(results[0]));
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateDownloadStatus", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public bool UpdateDownloadStatus(System.Data.DataTable DOWNLOADED, ref string errmsg, string filter) {
        object[] results = this.Invoke("UpdateDownloadStatus", new object[] {
                    DOWNLOADED,
                    errmsg,
                    filter});
        errmsg = ((string)(results[1]));
        return ((bool)(results[0]));
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateDB", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public bool UpdateDB(string SQLStatement, ref string errmsg, string filter) {
        object[] results = this.Invoke("UpdateDB", new object[] {
                    SQLStatement,
                    errmsg,
                    filter});
        errmsg = ((string)(results[1]));
        return ((bool)(results[0]));
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
[System.Xml.Serialization.XmlIncludeAttribute(typeof(SqlParameter))]
public abstract partial class DbParameter : MarshalByRefObject {
    
    private DbType dbTypeField;
    
    private ParameterDirection directionField;
    
    private bool isNullableField;
    
    private string parameterNameField;
    
    private int sizeField;
    
    private string sourceColumnField;
    
    private bool sourceColumnNullMappingField;
    
    private DataRowVersion sourceVersionField;
    
    private object valueField;
    
    /// <remarks/>
    public DbParameter() {
        this.directionField = ParameterDirection.Input;
        this.parameterNameField = "";
        this.sourceColumnField = "";
        this.sourceColumnNullMappingField = false;
        this.sourceVersionField = DataRowVersion.Current;
    }
    
    /// <remarks/>
    public DbType DbType {
        get {
            return this.dbTypeField;
        }
        set {
            this.dbTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(ParameterDirection.Input)]
    public ParameterDirection Direction {
        get {
            return this.directionField;
        }
        set {
            this.directionField = value;
        }
    }
    
    /// <remarks/>
    public bool IsNullable {
        get {
            return this.isNullableField;
        }
        set {
            this.isNullableField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string ParameterName {
        get {
            return this.parameterNameField;
        }
        set {
            this.parameterNameField = value;
        }
    }
    
    /// <remarks/>
    public int Size {
        get {
            return this.sizeField;
        }
        set {
            this.sizeField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute("")]
    public string SourceColumn {
        get {
            return this.sourceColumnField;
        }
        set {
            this.sourceColumnField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool SourceColumnNullMapping {
        get {
            return this.sourceColumnNullMappingField;
        }
        set {
            this.sourceColumnNullMappingField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(DataRowVersion.Current)]
    public DataRowVersion SourceVersion {
        get {
            return this.sourceVersionField;
        }
        set {
            this.sourceVersionField = value;
        }
    }
    
    /// <remarks/>
    public object Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
public partial class SqlParameter : DbParameter {
    
    private SqlCompareOptions compareInfoField;
    
    private string xmlSchemaCollectionDatabaseField;
    
    private string xmlSchemaCollectionOwningSchemaField;
    
    private string xmlSchemaCollectionNameField;
    
    private int localeIdField;
    
    private byte precisionField;
    
    private byte scaleField;
    
    private SqlDbType sqlDbTypeField;
    
    private object sqlValueField;
    
    private string udtTypeNameField;
    
    private string typeNameField;
    
    private int offsetField;
    
    /// <remarks/>
    public SqlParameter() {
        this.precisionField = ((byte)(0));
        this.scaleField = ((byte)(0));
    }
    
    /// <remarks/>
    public SqlCompareOptions CompareInfo {
        get {
            return this.compareInfoField;
        }
        set {
            this.compareInfoField = value;
        }
    }
    
    /// <remarks/>
    public string XmlSchemaCollectionDatabase {
        get {
            return this.xmlSchemaCollectionDatabaseField;
        }
        set {
            this.xmlSchemaCollectionDatabaseField = value;
        }
    }
    
    /// <remarks/>
    public string XmlSchemaCollectionOwningSchema {
        get {
            return this.xmlSchemaCollectionOwningSchemaField;
        }
        set {
            this.xmlSchemaCollectionOwningSchemaField = value;
        }
    }
    
    /// <remarks/>
    public string XmlSchemaCollectionName {
        get {
            return this.xmlSchemaCollectionNameField;
        }
        set {
            this.xmlSchemaCollectionNameField = value;
        }
    }
    
    /// <remarks/>
    public int LocaleId {
        get {
            return this.localeIdField;
        }
        set {
            this.localeIdField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(typeof(byte), "0")]
    public byte Precision {
        get {
            return this.precisionField;
        }
        set {
            this.precisionField = value;
        }
    }
    
    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(typeof(byte), "0")]
    public byte Scale {
        get {
            return this.scaleField;
        }
        set {
            this.scaleField = value;
        }
    }
    
    /// <remarks/>
    public SqlDbType SqlDbType {
        get {
            return this.sqlDbTypeField;
        }
        set {
            this.sqlDbTypeField = value;
        }
    }
    
    /// <remarks/>
    public object SqlValue {
        get {
            return this.sqlValueField;
        }
        set {
            this.sqlValueField = value;
        }
    }
    
    /// <remarks/>
    public string UdtTypeName {
        get {
            return this.udtTypeNameField;
        }
        set {
            this.udtTypeNameField = value;
        }
    }
    
    /// <remarks/>
    public string TypeName {
        get {
            return this.typeNameField;
        }
        set {
            this.typeNameField = value;
        }
    }
    
    /// <remarks/>
    public int Offset {
        get {
            return this.offsetField;
        }
        set {
            this.offsetField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class GetDataInDatasetCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal GetDataInDatasetCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <remarks/>
    public bool Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((bool)(this.results[0]));
        }
    }
    
    /// <remarks/>
    public System.Data.DataSet dsRecord {
        get {
            this.RaiseExceptionIfNecessary();
            return ((System.Data.DataSet)(this.results[1]));
        }
    }
    
    /// <remarks/>
    public string errmsg {
        get {
            this.RaiseExceptionIfNecessary();
            return ((string)(this.results[2]));
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class GetSysDBDataInDatasetCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal GetSysDBDataInDatasetCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <remarks/>
    public bool Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((bool)(this.results[0]));
        }
    }
    
    /// <remarks/>
    public System.Data.DataSet dsRecord {
        get {
            this.RaiseExceptionIfNecessary();
            return ((System.Data.DataSet)(this.results[1]));
        }
    }
    
    /// <remarks/>
    public string errmsg {
        get {
            this.RaiseExceptionIfNecessary();
            return ((string)(this.results[2]));
        }
    }
}
