/*
 * Tests MemBaseCacheProvider and the region caches it builds, checking both the ICache results and
 * what lands in the shared MembaseClient under which key. Build makes a cache for a region name
 * with no extra properties. Field reads a private instance or static field of MembaseNhCache by
 * reflection, and Stored looks a raw key up in the static client. Together they let a test compare
 * the stored key form with the key passed to the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Membase;
using NHibernate.Cache;
using Xunit;

namespace MembaseCacheProvider.Tests
{
    // MembaseNhCache keeps one client for the whole process, so these tests stay in one class, which xunit runs one test at a time
    public class MemBaseCacheProviderTests
    {
        private readonly MemBaseCacheProvider _provider = new MemBaseCacheProvider();

        private ICache Build(string regionName)
        {
            return _provider.BuildCache(regionName, new Dictionary<string, string>());
        }

        private static T Field<T>(object target, string name)
        {
            // A null target means a static field, so the flags switch between static and instance
            // lookup.
            var flags = BindingFlags.NonPublic | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            return (T)typeof(MembaseNhCache).GetField(name, flags).GetValue(target);
        }

        private static object Stored(string membaseKey)
        {
            // Reads the process-wide client directly, bypassing the cache's key mapping; null
            // means no unexpired item under that exact key.
            return Field<MembaseClient>(null, "_client").Get(membaseKey);
        }

        [Fact]
        public void RegionsTakeTheirPrefixAndExpirationFromTheSectionAndKeepApart()
        {
            var books = Build("Books");
            var authors = Build("Authors");

            books.Put(1, "Dune");
            authors.Put(1, "Herbert");

            // The two regions are expected to get different expirations and only Books a books_
            // prefix; a raw key is prefix, region, @ and key, e.g. books_Books@1.
            Assert.Equal(5, Field<int>(books, "_expiration"));
            Assert.Equal(20, Field<int>(authors, "_expiration"));
            Assert.Equal("Dune", Stored("books_Books@1"));
            Assert.Equal("Herbert", Stored("Authors@1"));
            Assert.Equal("Dune", books.Get(1));
            Assert.Equal("Herbert", authors.Get(1));
        }

        [Fact]
        public async Task EntitiesArePutGotAndTakenAway()
        {
            var books = Build("Books");
            books.Put(1, "Dune");
            books.Put(2, "Emma");
            await books.PutAsync(3, "Ulysses", CancellationToken.None);

            Assert.Equal("Dune", books.Get(1));
            Assert.Equal("Ulysses", await books.GetAsync(3, CancellationToken.None));

            books.Remove(1);
            await books.RemoveAsync(3, CancellationToken.None);
            Assert.Null(books.Get(1));
            Assert.Null(books.Get(3));
            Assert.Equal("Emma", books.Get(2));

            books.Clear();
            Assert.Null(books.Get(2));

            books.Put(4, "Persuasion");
            books.Destroy();
            Assert.Null(books.Get(4));
        }

        [Fact]
        public async Task QueryCacheKeysAreHashedWhenLongAndSpacesBecomeDashes()
        {
            var queries = Build("NHibernate.Cache.StandardQueryCache");
            // The SQL plus 250 x's makes every full key long enough to be hashed; the é and ü
            // variants differ in one non-ASCII character, so their hashes must still differ.
            var sql = "select book0_.Id from Books book0_ where book0_.Title like '" + new string('x', 250);
            queries.Put("where Title = a b", "short");
            queries.Put(sql + "é'", "e acute");
            queries.Put(sql + "ü'", "u umlaut");
            // Four long-running tasks write the 20000 keys interleaved, task t taking t, t+4, t+8
            // and so on, so the test checks that concurrent Puts lose nothing.
            await Task.WhenAll(Enumerable.Range(0, 4).Select(t => Task.Factory.StartNew(() =>
            {
                for (var i = t; i < 20000; i += 4)
                {
                    queries.Put(sql + i + "'", i);
                }
            }, TaskCreationOptions.LongRunning)));

            var fullKey = "NHibernate.Cache.StandardQueryCache@" + sql + "1'";
            // Entry 1 is stored under the Base64 MD5 of the UTF-8 region@key string, not under the
            // string itself.
            Assert.Equal(1, Stored(Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(fullKey)))));
            Assert.Equal("e acute", queries.Get(sql + "é'"));
            Assert.All(Enumerable.Range(0, 20000), i => Assert.Equal(i, queries.Get(sql + i + "'")));
            // Reading with dashes finds the entry put with spaces, so both forms map to the same
            // stored key.
            Assert.Equal("short", queries.Get("where-Title-=-a-b"));
        }

        [Fact]
        public void TimestampsRiseAndTimeoutIsAMinute()
        {
            var queries = Build("NHibernate.Cache.UpdateTimestampsCache");
            var first = queries.NextTimestamp();

            Assert.True(_provider.NextTimestamp() > first);
            // The expected Timeout is 60000 ms expressed in Timestamper ticks.
            Assert.Equal(60000L * Timestamper.OneMs, queries.Timeout);
        }

        [Fact]
        public void NoSpacesCacheKeyTransformerTurnsSpacesIntoUnderscores()
        {
            Assert.Equal("A_Normal_String", new NoSpacesCacheKeyTransformer().Transform("A Normal String"));
        }
    }
}
