/*
 * Tests Database<TContext> through ExampleDatabase: filtered and ordered reads,
 * Insert/Update/Attach with Save, Save and SaveEntity of detached entities, key-member lookup and
 * disposal. Each test gets a fresh instance, and Dispose removes products above id 25 and every
 * Stock row before disposing it, so the seeded products are taken to lie within ids 1 to 25. Read
 * opens its own context, so a check sees what reached the database, not the entity tracked by _db.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Lannera.Afx.Example.Models;
using Xunit;

namespace Lannera.Afx.Tests
{
    /// <summary>
    /// Database&lt;TContext&gt; as the example site uses it: ExampleDatabase over the Products table
    /// on MariaDB (example/App_Data/example.sql). Rows a test adds are deleted after it.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private readonly ExampleDatabase _db = new ExampleDatabase();

        /// <summary>
        /// The static constructor runs once, before the first test instance is created, so
        /// UseApplicationPath is in effect before any ExampleDatabase is built.
        /// </summary>
        static DatabaseTests()
        {
            SecurityDatabase.UseApplicationPath();
        }

        public void Dispose()
        {
            _db.Context.Database.ExecuteSqlCommand("DELETE FROM Products WHERE ProductID > 25");
            _db.Context.Database.ExecuteSqlCommand("DELETE FROM Stock");
            _db.Dispose();
        }

        private static Product Read(int id)
        {
            using (var db = new ExampleDatabase())
                return db.GetByID<Product>(id);
        }

        [Fact]
        public void GetFiltersAndOrders()
        {
            // Of the seeded products, five cost under 5, and the orderBy callback sorts them most
            // expensive first.
            var names = _db.Get<Product>(p => p.Price < 5, q => q.OrderByDescending(p => p.Price)).Select(p => p.Name);

            Assert.Equal(new[] { "Bucket", "Funnel", "Candle", "Quill", "Needle" }, names);
        }

        [Fact]
        public void InsertedRowIsStoredBySave()
        {
            var product = new Product { Name = "Ærø ferry", Price = 7.5M };
            _db.Insert(product);
            _db.Save();

            Assert.Equal("Ærø ferry", Read(product.ProductID).Name);
        }

        [Fact]
        public void UpdateWritesADetachedRow()
        {
            // The Product is new and never loaded, yet carries the key 3, so Update must attach it
            // as modified for Save to write it.
            _db.Update(new Product { ProductID = 3, Name = "Candle", Price = 3.25M });
            _db.Save();
            try
            {
                Assert.Equal(3.25M, Read(3).Price);
            }
            finally
            {
                // Dispose only deletes rows, so the seeded price is put back here.
                _db.Context.Database.ExecuteSqlCommand("UPDATE Products SET Price = 2.75 WHERE ProductID = 3");
            }
        }

        [Fact]
        public void AttachSkipsATrackedRow()
        {
            var product = new Product { ProductID = 3, Name = "Candle", Price = 2.75M };
            _db.Attach(product);
            // Attaching the same instance again must not throw and must leave it Unchanged.
            _db.Attach(product);

            Assert.Equal(EntityState.Unchanged, _db.Context.Entry(product).State);
        }

        [Fact]
        public void SaveOfAnEntityInsertsANewKeyAndUpdatesAKnownOne()
        {
            // With ProductID left at 0, Save inserts the row.
            _db.Save(new Product { Name = "Zither", Price = 80M });
            var id = _db.Get<Product>(p => p.Name == "Zither").Single().ProductID;

            // With an existing id, Save updates that row instead of adding another.
            _db.Save(new Product { ProductID = id, Name = "Zither", Price = 85M });

            Assert.Equal(85M, Read(id).Price);
        }

        [Fact]
        public void SaveOfAnEntityMatchesEveryMemberOfACompositeKey()
        {
            _db.Save(new Stock { ProductID = 1, Store = "North", Quantity = 5 });
            _db.Save(new Stock { ProductID = 1, Store = "South", Quantity = 2 });
            // The third save matches both ProductID and Store of the first, so North is updated to
            // 7 and only two Stock rows remain.
            _db.Save(new Stock { ProductID = 1, Store = "North", Quantity = 7 });

            using (var db = new ExampleDatabase())
                Assert.Equal(new[] { "North 7", "South 2" }, db.Get<Stock>(orderBy: q => q.OrderBy(s => s.Store)).Select(s => s.Store + " " + s.Quantity));
        }

        [Fact]
        public void SaveEntityUpdatesTheRowOfTheKey()
        {
            _db.Insert(new Product { Name = "Ladle", Price = 2M });
            _db.Save();
            var id = _db.Get<Product>(p => p.Name == "Ladle").Single().ProductID;

            // A separate context updates the row, with the key given explicitly to SaveEntity.
            using (var db = new ExampleDatabase())
                db.SaveEntity(new Product { ProductID = id, Name = "Ladle", Price = 2.5M }, id);

            Assert.Equal(2.5M, Read(id).Price);
        }

        [Fact]
        public void KeyMembersAreFoundByTheConceptualName()
        {
            Assert.Equal(new[] { "ProductID" }, _db.GetKeyMembers(new Product()));
            // A type that is not an entity of the context yields an empty key list rather than an
            // error.
            Assert.Empty(_db.GetKeyMembers(new Uri("http://127.0.0.1/")));
        }

        [Fact]
        public void DisposeDisposesTheContext()
        {
            var db = new ExampleDatabase();
            db.Dispose();

            // After Dispose the context refuses queries with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => db.Context.Products.Count());
        }
    }
}
