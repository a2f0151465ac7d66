using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.UsageStatistics.Entities;

namespace Security.Tests.AleUsageStatistics
{
    // A table held in a list: what is added is at once in the query and in Local.
    internal sealed class ListSet<T> : IDbSet<T> where T : class
    {
        public ObservableCollection<T> Local { get; } = new ObservableCollection<T>();

        private IQueryable<T> Query => Local.AsQueryable();
        public Type ElementType => Query.ElementType;
        public Expression Expression => Query.Expression;
        public IQueryProvider Provider => Query.Provider;
        public IEnumerator<T> GetEnumerator() => Local.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public T Add(T entity) { Local.Add(entity); return entity; }
        public T Remove(T entity) { Local.Remove(entity); return entity; }
        public T Attach(T entity) => Add(entity);
        public T Find(params object[] keyValues) => throw new NotSupportedException();
        public T Create() => throw new NotSupportedException();
        public TDerived Create<TDerived>() where TDerived : class, T => throw new NotSupportedException();
    }

    // The statistics store in lists; sessions are counted, writing ones apart.
    internal sealed class ListStatisticsContext : IStatisticsContext, IStatisticsSettingsContext
    {
        public IDbSet<StatisticsInvestigation> Investigations { get; } = new ListSet<StatisticsInvestigation>();
        public IDbSet<StatisticsOrigin> Origins { get; } = new ListSet<StatisticsOrigin>();
        public IDbSet<StatisticsComputer> Computers { get; } = new ListSet<StatisticsComputer>();
        public IDbSet<StatisticsSettingsProperty> StatisticsSettings { get; } = new ListSet<StatisticsSettingsProperty>();
        public int WritingSessions { get; private set; }

        public IDisposable BeginSettingsSession(bool flag)
        {
            if (flag)
                WritingSessions++;
            return new Session();
        }

        private sealed class Session : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    internal sealed class TestEnvironment : IEnvironment
    {
        public DateTime NowDateTime => new DateTime(2026, 12, 13, 12, 0, 0);
        public Version AleVersion => new Version(1, 0);
        public string AccountName => throw new NotSupportedException();
        public string DomainName => throw new NotSupportedException();
        public string UserName => throw new NotSupportedException();
        public string MachineName => throw new NotSupportedException();
        public string HostName => throw new NotSupportedException();
        public IReadOnlyCollection<IPAddress> AddressList => throw new NotSupportedException();
        public string OSVersion => "Test OS";
        public string OSDrive => throw new NotSupportedException();
        public string ClrVersion => throw new NotSupportedException();
        public TimeZoneInfo TimeZone => TimeZoneInfo.Local;
    }
}
