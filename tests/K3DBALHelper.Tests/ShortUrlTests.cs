/*
 * Saves one pool with a unique short URL and checks procHelper.checkShortUrls against it. The URL
 * is free for the record that holds it and taken for another record, even when written in upper
 * case. It is also taken when checked for another source type, and a fresh URL is free.
 */
using K3Daten;
using Xunit;

namespace K3DBALHelper.Tests
{
    public class ShortUrlTests : DatabaseTest
    {
        public ShortUrlTests(TestEnvironment environment) : base(environment) { }

        [Fact]
        public void A_short_url_is_free_only_for_the_record_that_holds_it()
        {
            string url = Unique("kurs-");
            var pool = new tblKursPool(Session) { ShortURLName = url, repGuid = Unique("rep") };
            pool.Save();

            Assert.True(procHelper.checkShortUrls(url, Session, procHelper.SourceShortURL.Kurspool, pool.repGuid));
            Assert.False(procHelper.checkShortUrls(url.ToUpper(), Session, procHelper.SourceShortURL.Kurspool, "other"));
            Assert.False(procHelper.checkShortUrls(url, Session, procHelper.SourceShortURL.Products, pool.repGuid));
            Assert.True(procHelper.checkShortUrls(Unique("frei-"), Session, procHelper.SourceShortURL.Mitgliedschaft, null));
        }
    }
}
