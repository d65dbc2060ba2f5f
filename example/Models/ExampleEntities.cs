/*
 * Entity Framework model of the example, with products and their stock per store, wrapped by
 * ExampleDatabase in the Afx Database helper that the products controller uses.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace Lannera.Afx.Example.Models
{
    /// <summary>
    /// Database-first context over Model.csdl/ssdl/msl (conceptual namespace Model).
    /// </summary>
    public class ExampleEntities : DbContext
    {
        public ExampleEntities()
            : base("name=ExampleEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building the model from these classes, so
            // the context needs the mapping named by the connection string.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Product> Products { get; set; }
        public virtual DbSet<Stock> Stocks { get; set; }
    }

    public class Product
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
    }

    public class Stock
    {
        public int ProductID { get; set; }
        public string Store { get; set; }
        public int Quantity { get; set; }
    }

    public class ExampleDatabase : Lannera.Afx.ComponentModel.Database<ExampleEntities>
    {
    }
}
