using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;


namespace Ellavan.AuditCore.ReportServerTool.ReportService2010 {
public sealed partial class ReportServerSoapClient : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    /// <remarks/>
    public event Operation01CompletedEventHandler operation01Completed;
    
    /// <remarks/>
    public event Operation02CompletedEventHandler operation02Completed;
    
    /// <remarks/>
    public event Operation03CompletedEventHandler operation03Completed;
    
    /// <remarks/>
    public event FolderCreatedHandler folderCreated;
    
    /// <remarks/>
    public event Operation04CompletedEventHandler operation04Completed;
    
    /// <remarks/>
    public event Operation05CompletedEventHandler operation05Completed;
    
    /// <remarks/>
    public event ReportsCompletedHandler reportsCompleted;
    
    /// <remarks/>
    public event Operation06CompletedEventHandler operation06Completed;
    
    /// <remarks/>
    public event Operation07CompletedEventHandler operation07Completed;
    
    /// <remarks/>
    public event FoldersCompletedHandler foldersCompleted;
    
    /// <remarks/>
    public event Operation08CompletedEventHandler operation08Completed;
    
    /// <remarks/>
    public event Operation09CompletedEventHandler operation09Completed;
    
    /// <remarks/>
    public event Operation10CompletedEventHandler operation10Completed;
    
    /// <remarks/>
    public event Operation11CompletedEventHandler operation11Completed;
    
    /// <remarks/>
    public event Operation12CompletedEventHandler operation12Completed;
    
    /// <remarks/>
    public event Operation13CompletedEventHandler operation13Completed;
    
    /// <remarks/>
    public event Operation14CompletedEventHandler operation14Completed;
    
    /// <remarks/>
    public event Operation15CompletedEventHandler operation15Completed;
    
    /// <remarks/>
    public event Operation16CompletedEventHandler operation16Completed;
    
    /// <remarks/>
    public event Operation17CompletedEventHandler operation17Completed;
    
    /// <remarks/>
    public event InvokeNoArgsCompletedEventHandler invokeNoArgsCompleted;
    
    /// <remarks/>
    public event DataSourcesCompletedHandler listParameterStatesCompleted;
    
    /// <remarks/>
    public event CreateReportEditSessionCompletedEventHandler createReportEditSessionCompleted;
    
    /// <remarks/>
    public event CreateLinkedItemCompletedEventHandler createLinkedItemCompleted;
    
    /// <remarks/>
    public event SetItemLinkCompletedEventHandler setItemLinkCompleted;
    
    /// <remarks/>
    public event GetItemLinkCompletedEventHandler getItemLinkCompleted;
    
    /// <remarks/>
    public event ReportUploadedHandler listExecutionSettingsCompleted;
    
    /// <remarks/>
    public event SetExecutionOptionsCompletedEventHandler setExecutionOptionsCompleted;
    
    /// <remarks/>
    public event GetExecutionOptionsCompletedEventHandler getExecutionOptionsCompleted;
    
    /// <remarks/>
    public event UpdateItemExecutionSnapshotCompletedEventHandler updateItemExecutionSnapshotCompleted;
    
    /// <remarks/>
    public event SetCacheOptionsCompletedEventHandler setCacheOptionsCompleted;
    
    /// <remarks/>
    public event GetCacheOptionsCompletedEventHandler getCacheOptionsCompleted;
    
    /// <remarks/>
    public event FlushCacheCompletedEventHandler flushCacheCompleted;
    
    /// <remarks/>
    public event CreateItemHistorySnapshotCompletedEventHandler createItemHistorySnapshotCompleted;
    
    /// <remarks/>
    public event Operation18CompletedEventHandler operation18Completed;
    
    /// <remarks/>
    public event Operation19CompletedEventHandler operation19Completed;
    
    /// <remarks/>
    public event Operation20CompletedEventHandler operation20Completed;
    
    /// <remarks/>
    public event Operation21CompletedEventHandler operation21Completed;
    
    /// <remarks/>
    public event Operation22CompletedEventHandler operation22Completed;
    
    /// <remarks/>
    public event Operation23CompletedEventHandler operation23Completed;
    
    /// <remarks/>
    public event Operation24CompletedEventHandler operation24Completed;
    
    /// <remarks/>
    public event Operation25CompletedEventHandler operation25Completed;
    
    /// <remarks/>
    public event Operation26CompletedEventHandler operation26Completed;
    
    /// <remarks/>
    public event Operation27CompletedEventHandler operation27Completed;
    
    /// <remarks/>
    public event Operation28CompletedEventHandler operation28Completed;
    
    /// <remarks/>
    public event ItemEventHandler01 itemEvent01;
}
}
