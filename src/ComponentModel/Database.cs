/*
 * Wraps an Entity Framework DbContext of type TContext for generic entity access. It creates the
 * context with proxy creation off and an optional command timeout. It queries with filter,
 * ordering and includes, stages inserts, updates and attaches, and saves either all pending
 * changes or one entity matched by its primary key. Insert, Update and Attach only change tracking
 * state, so Save() must follow them to persist anything. Save<TEntity> and SaveEntity call
 * SaveChanges themselves, which also writes whatever else is pending. The context belongs to this
 * object and is disposed with it.
 */
namespace Lannera.Afx.ComponentModel {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Diagnostics;
    using System.Data.Entity.Core.Objects;

    public abstract class Database<TContext> : IDisposable
        where TContext : DbContext, new()
    {
        public readonly long NewID = -1;
        public TContext Context { get; private set; }
        public ObjectStateManager ContextStateManager { get { return ((IObjectContextAdapter)Context).ObjectContext.ObjectStateManager; } }
        public bool ProxyCreationEnabled { get { return Context.Configuration.ProxyCreationEnabled; } set { Context.Configuration.ProxyCreationEnabled = value; } }
        
        private bool _disposed;

        protected Database() : this(Activator.CreateInstance<TContext>()) { }
        protected Database(TContext context) : this(context, null) { }
        protected Database(TContext context, int? commandTimeout)
            : base() {
            this.Context = context;
            // With proxies off, entities are plain instances, so related data arrives only through
            // the includes given to Get.
            this.ProxyCreationEnabled = false;
            // A null timeout leaves the context's own default in place.
            if (commandTimeout != null)
                ((IObjectContextAdapter)context).ObjectContext.CommandTimeout = commandTimeout.Value;
        }
        
        public void Save() {
            try {
                Context.SaveChanges();
            } catch (Exception x) {
                Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} DATABASE ERROR --> {1}", DateTime.Now, x.ToStringComplete()));
                // A bare throw rethrows with the original stack trace after the error is logged.
                throw;
            }
        }
        
        public void Save<TEntity>(TEntity entity)
            where TEntity : class {

            // this is the semi-generic way of saving entities using their primary keys as the matching key

            var dbset = this.GetDbSet<TEntity>();
            var target = this.Context.Entry(entity);
            // Returns null when the metadata workspace holds no entity types, and an empty array
            // when no type named "Model." plus the runtime type name exists; Find below then
            // throws either way.
            var keys = this.GetKeyMembers(entity);

            // Every key member's value is passed, in key order, so a composite key matches by full key.
            var model = dbset.Find(keys.Select(k => target.Property(k).CurrentValue).ToArray());

            // When no row has that key, a fresh instance is created and added, so the same copy
            // step below serves both insert and update.
            if (model == null)
                model = dbset.Add(dbset.Create());

            var current = this.Context.Entry(model);
            // SetValues copies values by property name onto the tracked instance. The passed
            // object itself stays untracked.
            current.CurrentValues.SetValues(entity);
            
            Context.SaveChanges();
        }

        public void SaveEntity(dynamic value, dynamic primaryId) {
            var type = value.GetType();
            var state = EntityState.Modified;
            DbEntityEntry source = Context.Entry(value);

            // Entry(value) binds at run time to the non-generic Entry(object), because value is
            // dynamic.
            if (source == null)
                throw new Exception("Error occured while accessing current entry.");

            try {
                // Find takes primaryId as a single key value, so this path suits entities with a
                // one-part key.
                object model = Context.Set(type).Find(primaryId);

                if (model == null) {
                    state = EntityState.Added;

                    model = Context.Set(type).Create();
                    Context.Set(type).Add(model);
                }

                var target = Context.Entry(model);
                // Every property of the target is read from the source by the same name, so both
                // must share the entity's property set.
                foreach (var name in target.CurrentValues.PropertyNames)
                    target.Property(name).CurrentValue = source.Property(name).CurrentValue;

                // Modified marks every property as changed, so the update writes all columns, not
                // just the changed ones.
                target.State = state;
                Context.SaveChanges();
            } catch (Exception x) {
                // When the outer message mentions an inner exception, the inner exception's
                // message is logged instead.
                Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} DATABASE ENTITY ERROR --> {1}", DateTime.Now, x.Message.ToLower().Contains("inner exception") ? x.InnerException.Message : x.Message));
                throw;
            }
        }

        public TEntity GetByID<TEntity>(object id)
            where TEntity : class
        {
            return GetDbSet<TEntity>().Find(id);
        }

        public string[] GetKeyMembers<TEntity>(TEntity entity) 
            where TEntity : class
        {
            var entityName = entity.GetType().Name;
            var types = ContextStateManager.MetadataWorkspace.GetItems<EntityType>(DataSpace.CSpace);
            if (types != null && types.Count > 0) {
                // Key names come back in key order, and Save<TEntity> relies on that order to
                // build its Find arguments.
                return types.Where(e => e.FullName.Equals("Model." + entityName)).SelectMany(e => e.KeyMembers).Select(e => e.Name).ToArray();
            } else return null;
        }

        public virtual IEnumerable<TEntity> Get<TEntity>(
            Expression<Func<TEntity, bool>> filter = null,
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null,
            string includeProperties = "")
            where TEntity : class
        {
            IQueryable<TEntity> query = GetDbSet<TEntity>();

            if (filter != null)
                query = query.Where(filter);

            // For example, "Orders,Orders.Lines" adds two Include calls, and the default empty
            // string adds none.
            foreach (var includeProperty in includeProperties.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                query = query.Include(includeProperty);

            // ToList runs the query at once, so the results stay usable after the context is
            // disposed.
            return orderBy != null
              ? orderBy(query).ToList()
              : query.ToList();
        }

        public void Insert<TEntity>(TEntity entity)
            where TEntity : class
        {
            GetDbSet<TEntity>().Add(entity);
        }

        public void Update<TEntity>(TEntity entityToUpdate)
            where TEntity : class
        {
            GetDbSet<TEntity>().Attach(entityToUpdate);
            // Attaching and then setting Modified makes the next Save write every column of this
            // instance.
            Context.Entry(entityToUpdate).State = EntityState.Modified;
        }

        public void Attach<TEntity>(TEntity entity)
            where TEntity : class
        {
            // Entities that are already tracked keep their current state, so a pending Added or
            // Modified is left untouched.
            if (Context.Entry(entity).State == EntityState.Detached)
                GetDbSet<TEntity>().Attach(entity);
        }

        private DbSet<TEntity> GetDbSet<TEntity>() where TEntity : class {
            return Context.Set<TEntity>();
        }

        protected virtual void Dispose(bool disposing) {
            if (!this._disposed) {
                // From the finalizer, disposing is false and the context is skipped, since it may
                // already be finalized.
                if (disposing) {
                    this.Context.Dispose();
                }
            }
            this._disposed = true;
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Database() {
            this.Dispose(false);
        }
    }
}
