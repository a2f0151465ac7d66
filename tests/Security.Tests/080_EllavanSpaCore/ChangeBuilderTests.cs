using System;
using System.Globalization;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Core;
using Xunit;

namespace Security.Tests.SpaCore
{
    public class ChangeBuilderTests
    {
        [Fact]
        public void AMovedWebBecomesAMovedChangeWithItsOldAndNewUrl()
        {
            var web = new WebSiteEvent(new WebSiteKey(Guid.NewGuid(), new SiteKey(Guid.NewGuid(), Guid.NewGuid())), WebAuditOperation.WebMoved)
            {
                Time = new DateTime(2026, 1, 1, 9, 0, 0),
                Url = "http://sp/sites/hr/news",
                UserLogin = @"CORP\ann",
                SiteUrl = "http://sp/sites/hr",
                RelativeUrl = "/sites/hr/old",
                NewRelativeUrl = "/sites/hr/news",
                Title = "News",
            };

            var change = new AuditChangeFactory(CultureInfo.InvariantCulture, VisibilityMasks.Visible).Create(web);

            Assert.Equal(AuditChangeType.Moved, change.ChangeType);
            Assert.Equal(@"CORP\ann", change.Who);
            Assert.Equal("http://sp/sites/hr/news", change.ObjectUrl);
            Assert.Equal(new DateTime(2026, 1, 1, 9, 0, 0), change.WhenChanged);
            var url = Assert.Single(change.ChangeDetails);
            Assert.Equal("/sites/hr/old", url.OldValue);
            Assert.Equal("/sites/hr/news", url.NewValue);
            Assert.Contains(change.ObjectProperties, x => x.Value == "News");
        }
    }
}
