/*
 * Internal contracts for cursor-style value sources, refresh, start, account lookup by ItemKey,
 * item collections and database loading. IStateHolder is a MoveNext, GetCurrentObject and Reset
 * cursor; IValueProvider adds Refresh and a typed current value, and ISnapshotSource hands out
 * such a provider while also creating result holders.
 */
using AccountInfo = Ellavan.SQLA.Common.ScopeProvider.AccountInfo;
using System.Collections.Generic;
using Ellavan.SQLA.Collector.Configuration.Host.Common;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library.DatabaseManagment;

internal interface ISnapshotSource<T0> : IResultProvider
{
	IValueProvider<T0> GetEnumerator();
}

internal interface IResultProvider
{
	IStateHolder CreateResult();
}

internal interface IDatabaseLoader
{
	void Initialize();
	void ImportNames(IEnumerable<string> names, ConnectionFactory connectionFactory);
	void ImportAgItems(List<AgItem> agItems, ConnectionFactory connectionFactory);
}

internal interface IRefreshable
{
	void Refresh();
}

internal interface IAccountStore
{
	void StoreAccount(ItemKey key, AccountInfo account);
	AccountInfo FindAccount(ItemKey key);
	void RemoveAccounts(IEnumerable<ItemKey> keys);
}

internal interface IValueProvider<T0> : IStateHolder, IRefreshable
{
	/// <summary>
	/// The new modifier hides the object-returning member, so callers through IStateHolder get the
	/// untyped version.
	/// </summary>
	new T0 GetCurrentObject();
}

internal interface IItemCollection<T0> where T0 : IItemLocation
{
	void Clear();
	IEnumerable<T0> GetItems();
	void Add(T0 item);
	void Remove(T0 item);
	void RemoveKeys(IEnumerable<ItemKey> keys);
}

internal interface IStartable
{
	void Start();
}

internal interface IStateHolder
{
	bool MoveNext();
	object GetCurrentObject();
	void Reset();
}
