using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;
using Ellavan.AuditCore.ReportServerTool.ReportService2010;
using System.Xml.Schema;

	internal sealed class
	  CatalogFolder : CatalogItemAdapter ,ICatalogItem ,ICatalogItemAccessor{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool shouldPopulate;
		private readonly Dictionary<string,CatalogFolder > childFolders =new Dictionary<string, CatalogFolder>();
		private readonly Dictionary<Guid,ConfigurationStore > reports =new Dictionary<Guid, ConfigurationStore>();
		private readonly Dictionary<string,DataSourceItem > dataSources =new Dictionary<string, DataSourceItem>();
		public CatalogFolder(CatalogContext context,string path,bool populate=true):base(ReportName.FromPath(path),context.FindItem(path))
		{
			if( context==null) {
				throw new ArgumentNullException(StringResolver.GetString(-1851571734));
			}
			using(new Log.LogScope(StringResolver.GetString(-1851571743),Log.LogLevel.Debug))
			{
				Log.LogInfo(StringResolver.GetString(-1851569869)+Path());
				Log.LogInfo(StringResolver.GetString(-1851569492)+populate.ToString());
				SetShouldPopulate(populate);
				PopulateChildren();
			}
		}
		private CatalogFolder(CatalogEntry entry ,bool populate=true):base(ReportName.FromPath(entry.ItemPath),entry){
			if( entry==null) {
				throw new ArgumentNullException(StringResolver.GetString(-1851571784));
			}
			using(new Log.LogScope(StringResolver.GetString(-1851571743),Log.LogLevel.Debug))
			{
				Log.LogInfo(StringResolver.GetString(-1851569869)+Path());
				Log.LogInfo(StringResolver.GetString(-1851569492)+populate.ToString());
				SetShouldPopulate(populate);
				if(ShouldPopulate()){
					PopulateChildren();
				}
			}
		}
		public static void CreateFolder(CatalogContext context ,string path){
			if( context==null) {
				throw new ArgumentNullException(StringResolver.GetString(-1851571793));
			}
			if(path==null){
				throw new ArgumentNullException(StringResolver.GetString(-1851571806));
			}
			try{
				context.CreateFolder(path);
			}
			catch(TransientFaultException){
				CreateFolder(context,PathUtility.GetParentPath(path));
				CreateFolder(context,path);
			}catch(GeneralFaultException _){}
		}
		public bool ShouldPopulate(){
			return this .shouldPopulate;
		}
		private void SetShouldPopulate(bool value ){
			this .shouldPopulate=value;
		}
		public bool ContainsChildFolder(IItemPath name){
			if(name==null){
				throw new ArgumentNullException(StringResolver.GetString(-1851571879));
			}
			return this .childFolders.ContainsKey(name.Value);
		}
		public ICatalogItem GetChildFolder(IItemPath name){
			if( name==null){
				throw new ArgumentNullException(StringResolver.GetString(-1851571892));
			}
			return this .childFolders[name.Value];
		}
		public ICatalogItem CreateChildFolder(IItemPath name){
			if(name==null){
				throw new ArgumentNullException(StringResolver.GetString(-1851571901));
			}
			return new CatalogFolder(Context().Service.CreateFolder(PathUtility.JoinPath(new string[]{Path(),name.Value})));
		}
		public IEnumerable<ICatalogItem>EnumerateChildFolders(){
			foreach(var _ in this .childFolders.Values){
				yield return _;
			}
		}
		public bool ContainsReport(Guid id) => this .reports.ContainsKey(id);
		public IConfigSource GetReport(Guid id)=> this .reports[id];
		public ConfigurationStore CreateReport(ConfigurationFile file){
			if(file==null){
				throw new ArgumentNullException(StringResolver.GetString(-1851571850));
			}
			var entry=Context().Service.CreateReport(file,Path());
			var report=new ConfigurationStore(entry.ItemPath,entry);
			AddReport(report);return report;
		}
		public void RemoveReport(Guid id){
			if(!ContainsReport(id)){
				return;
			}
			reports[id].Delete();
			reports.Remove(id);
		}
		public IEnumerable<IConfigSource>EnumerateReports(){
			foreach(var _ in this .reports.Values){
				yield return _;
			}
		}
		public bool ContainsDataSource(IItemPath name ){
			if(name==null){
				throw new ArgumentNullException(StringResolver.GetString(-1851571859));
			}
			return this .dataSources.ContainsKey(name.Value);
		}
		public DataSourceModel GetDataSource(IItemPath name){
			if(name==null){
				throw new ArgumentNullException(StringResolver.GetString(-1851571872));
			}
			return this .dataSources[name.Value];
		}
		public DataSourceItem CreateDataSource(DataSourceDefinitionBuilder definition){
			if(definition==null){
				throw new ArgumentNullException(StringResolver.GetString(-1851571945));
			}
			var entry=Context().Service.CreateDataSource(definition,Path());
			var dataSource=new DataSourceItem(entry.ItemPath,entry);
			return dataSource;
		}
		public IEnumerable<DataSourceModel>EnumerateDataSources(){
			foreach(var _ in this .dataSources.Values){
				yield return _;
			}
		}
		private void AddChildFolder(CatalogFolder folder)=>childFolders.Add(folder.PathReference().Value,folder);
		private void AddChildFolder(CatalogEntry entry)=>AddChildFolder(new CatalogFolder(entry,ShouldPopulate()));
		private void AddReport(ConfigurationStore report){
			using(new Log.LogScope(StringResolver.GetString(-1851571958),Log.LogLevel.Debug))
			{
				var id=report.GetOptionalGuid();
				if(!id.HasValue){
					Log.LogInfo(StringResolver.GetString(-1851569262));
					return;
				}
				if(reports.ContainsKey(id.Value)){
					Log.LogInfo(StringResolver.GetString(-1851569326));
					Log.LogInfo(StringResolver.GetString(-1851569408)+reports[id.Value].Path());
					return;
				}
				reports.Add(id.Value,report);
			}
		}
		private void AddReport(CatalogEntry entry)=>AddReport(new ConfigurationStore(entry.ItemPath,entry));

		private void AddDataSource(DataSourceItem dataSource )=>dataSources.Add(dataSource.PathReference().Value,dataSource);
		private void AddDataSource(CatalogEntry entry)=>AddDataSource(new DataSourceItem(entry.ItemPath,entry));
		public void LoadItem(CatalogEntry entry ){
			if(entry==null){
				throw new ArgumentNullException(StringResolver.GetString(-1851571933));
			}
			using(new Log.LogScope(StringResolver.GetString(-1851571498),Log.LogLevel.Debug))
			{
				Log.LogInfo(StringResolver.GetString(-1851571474)+entry.Kind);
				Log.LogInfo(StringResolver.GetString(-1851571556)+entry.ItemPath);
				switch(entry.Kind){
					case ItemKind.Directory: 
						AddChildFolder(entry);break;
					case ItemKind.Report:  
						AddReport(entry);break;
					case ItemKind.DataSource: 
						AddDataSource(entry);break;
					default: 
					Log.LogInfo(StringResolver.GetString(-1851571574));break;
				}
			}
		}
		public void PopulateChildren(){
			using(new Log.LogScope(StringResolver.GetString(-1851571636),Log.LogLevel.Debug))
			{
				Log.LogInfo(StringResolver.GetString(-1851569869)+Path());
				foreach(var _ in GetService().ListChildren(Path(),false))
				{
					LoadItem(_);
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	public sealed class DataSourcesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
		private object[] results;
		internal DataSourcesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
			this.results = results;
		}
		public Ellavan.AuditCore.ReportServerTool.ReportService2010.DataSource[] GetDataSources() {
			this.RaiseExceptionIfNecessary();
			return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.DataSource[])(this.results[0]));
		}
	}
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	public sealed class CatalogItemsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
		private object[] results;
		internal CatalogItemsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
			this.results = results;
		}
		public Ellavan.AuditCore.ReportServerTool.ReportService2010.CatalogItem[] GetCatalogItems() {
			this.RaiseExceptionIfNecessary();
			return ((Ellavan.AuditCore.ReportServerTool.ReportService2010.CatalogItem[])(this.results[0]));
		}
	}
