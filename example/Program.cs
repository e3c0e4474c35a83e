/*
 * Runs a console demo that saves books to a fresh SQLite file through NHibernate with the
 * second-level and query caches on. It then repeats reads, makes an update, runs a cacheable query
 * twice and evicts the cached books. Every step goes through Run, which gives it its own session
 * and transaction and prints how many statements it sent to the database. A new session per step
 * means a step with no statements was answered by the shared cache, not by a session's first-level
 * cache.
 */
using System;
using System.IO;
using System.Linq;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;

namespace MembaseCacheExample
{
    public class Book
    {
        public virtual int Id { get; set; }

        public virtual string Title { get; set; }
    }

    /// <summary>
    /// plays the app's part: NHibernate loads the cache provider by its name, the Books region is set in App.config
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Marks Book as cacheable read-write in region Books; the native generator lets SQLite
        /// assign the int ids.
        /// </summary>
        private const string Mapping = @"<hibernate-mapping xmlns='urn:nhibernate-mapping-2.2' assembly='MembaseCacheExample' namespace='MembaseCacheExample'>
  <class name='Book' table='Books'>
    <cache usage='read-write' region='Books' />
    <id name='Id'><generator class='native' /></id>
    <property name='Title' />
  </class>
</hibernate-mapping>";

        public static void Main(string[] args)
        {
            var titles = args.Length > 0 ? args : new[] { "Dune", "Emma", "Ulysses" };
            var database = Path.Combine(Path.GetTempPath(), "membase-cache-example.db");
            // Deleting the file gives each run an empty database; File.Delete does not throw when
            // the file is absent.
            File.Delete(database);

            var configuration = new Configuration()
                .SetProperty(NHibernate.Cfg.Environment.ConnectionDriver, "NHibernate.Driver.SQLite20Driver")
                .SetProperty(NHibernate.Cfg.Environment.Dialect, "NHibernate.Dialect.SQLiteDialect")
                .SetProperty(NHibernate.Cfg.Environment.ConnectionString, "Data Source=" + database)
                .SetProperty(NHibernate.Cfg.Environment.UseSecondLevelCache, "true")
                .SetProperty(NHibernate.Cfg.Environment.UseQueryCache, "true")
                .SetProperty(NHibernate.Cfg.Environment.CacheProvider, "MembaseCacheProvider.MemBaseCacheProvider, MembaseRegionCacheProvider")
                .SetProperty(NHibernate.Cfg.Environment.GenerateStatistics, "true")
                .AddXmlString(Mapping);
            // Create(false, true) runs the table DDL against the database without echoing the
            // script to the console.
            new SchemaExport(configuration).Create(false, true);

            using (var factory = configuration.BuildSessionFactory())
            {
                // ToArray forces the lazy Select to save every book inside this session and before
                // the commit; Save returns each id as object, hence the Cast.
                var ids = Run(factory, "saved", session => titles.Select(title => session.Save(new Book { Title = title })).Cast<int>().ToArray());
                foreach (var read in new[] { "first read", "second read" })
                {
                    foreach (var id in ids)
                    {
                        Run(factory, read + " of " + id, session => session.Get<Book>(id).Title);
                    }
                }
                // The += both changes the loaded entity, which the commit flushes as an UPDATE,
                // and yields the new title that Run prints.
                Run(factory, "updated " + ids[0], session => session.Get<Book>(ids[0]).Title += " (2nd edition)");
                Run(factory, "read after the update", session => session.Get<Book>(ids[0]).Title);
                for (var run = 1; run <= 2; run++)
                {
                    // Run 2 repeats the same query and parameter as run 1, so the query cache can
                    // answer it.
                    Run(factory, "query for titles starting with " + titles.Last() + ", run " + run, session => string.Join(", ", session
                        .CreateQuery("from Book b where b.Title like :title").SetString("title", titles.Last() + "%")
                        .SetCacheable(true).List<Book>().Select(book => book.Title)));
                }
                // Dropping every cached Book makes the next Get load from the database again.
                factory.EvictEntity(typeof(Book).FullName);
                Run(factory, "read after the eviction", session => session.Get<Book>(ids[0]).Title);
            }
        }

        private static T Run<T>(ISessionFactory factory, string step, Func<ISession, T> work)
        {
            // The counter is shared by the whole factory, so the difference taken after the commit
            // is what this step alone prepared.
            var statements = factory.Statistics.PrepareStatementCount;
            using (var session = factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var result = work(session);
                transaction.Commit();
                statements = factory.Statistics.PrepareStatementCount - statements;
                Console.WriteLine("{0}: {1} ({2})", step, result is int[] ids ? string.Join(", ", ids) : result,
                                  statements == 0 ? "served by the cache" : statements + " statement(s) to the database");
                return result;
            }
        }
    }
}
