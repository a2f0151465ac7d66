using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis.Filters
{
    /// <summary>
    /// Фильтр, размножающий 1 FsEvent в N следующих один за другим FsEvent,
    /// скопировав его для каждого пользователя в его WhoData
    /// </summary>
    public class UserSplitter : AlteringFilter2<FsEvent>
    {
        private class FilterCoreImpl : FilterCore
        {
            public override IEnumerable<FsEvent> Mangle(FsEvent t)
            {
                return Split(t);
            }
        }

        private FilterCoreImpl m_filterCore;

        public UserSplitter()
        {
            m_filterCore = new FilterCoreImpl();
        }

        #region AlteringFilter2<FsEvent>

        protected override FilterCore CreateFilterCore()
        {
            return m_filterCore;
        }

        #endregion AlteringFilter2<FsEvent>

        /// <param name="t">Объявляем параметром т.к. иначе на нем срабатывает сжатие</param>
        public static IEnumerable<FsEvent> Split(FsEvent t)
        {
            if (t.WhoData.Count > 1)
            {
                FsEvent allButWho = (FsEvent)t.Clone();
                allButWho.WhoData.Clear();
                foreach (WhoData who in t.WhoData)
                {
                    FsEvent newEvent = (FsEvent)allButWho.Clone();
                    newEvent.WhoData.Add(who);
                    yield return newEvent;
                }
            }
            else
                yield return t;
        }
    }
}
