/*
 * Keeps a dictionary of entities keyed by their string ID and tells subscribers when entities are
 * added, changed or removed. The protected mutators schedule their work through an IProcessingCtx,
 * which by default runs it at once on the caller's thread. The *_impl methods then update the
 * dictionary under the instance lock and raise events. Every event goes out twice: once to typed
 * TItemsChanged handlers and once to TItemsChangedLL handlers, which get the entities passed
 * through Packer.Pack. Change events pass through a fire strategy: the simple one raises them
 * straight away, and the cache one merges them by ID and sends them as a batch from a timer. The
 * event accessors, the lock(this) blocks and the Synchronized fire methods all use one monitor,
 * the instance itself.
 */
#region using CLR

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using IxteTo;
using IxteTo.ActiveObject;

#endregion

namespace LMAX.Common
{
    /// <summary>
    /// TEntity must supply an ID to key on and must be able to clone itself, because the cache
    /// strategy stores clones.
    /// </summary>
    public class BaseCollectionItems<TEntity> : Utils.MarshalByRefObjectInfiniteLifeTime, ICollectionItems<TEntity>, IDisposable where TEntity : IEquatable<TEntity>, ICloneable<TEntity>, IEntity<TEntity>
    {
        /// <summary>
        /// Returns a fresh array copied under the lock, so callers can enumerate it while other
        /// threads change the collection; the order follows the dictionary's enumeration.
        /// </summary>
        public virtual TEntity[] Items
        {
            get { return ItemsCore; }
        }

        private TEntity[] ItemsCore
        {
            get
            {
                TEntity[] _entities;

                // вот точно так делать нельзя, чтобы при блокировке заканчивались ресурсы - сними копию в кучу и после из кучи считай
                lock (this)
                {
                    _entities = new TEntity[m_entities.Values.Count];
                    m_entities.Values.CopyTo(_entities, 0);
                }
                return _entities;
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown ID throws KeyNotFoundException instead of
        /// returning a default; TryGetByID is the form to use when the entity may be absent.
        /// </summary>
        public virtual TEntity GetByID(string _id)
        {
            TEntity result;

            lock (this) { result = m_entities[_id]; }

            return result;
        }

        public virtual bool TryGetByID(string _id, out TEntity _result)
        {
            bool b;

            lock (this) { b = m_entities.TryGetValue(_id, out _result); }

            return b;
        }

        /// <summary>
        /// Gives the same answer as IsExist, reached through TryGetByID; the entity that was found
        /// is discarded.
        /// </summary>
        public bool Exists(string _id)
        {
            TEntity r;
            return TryGetByID(_id, out r);
        }

        /// <summary>
        /// Scans linearly under the lock and returns the first entity, in dictionary enumeration
        /// order, for which the predicate is true. The predicate runs while the lock is held, so
        /// every other reader and writer waits until it returns.
        /// </summary>
        public virtual bool TryGetByID(Predicate<TEntity> _finder, out TEntity _result)
        {
            _result = default(TEntity);
            lock (this)
                foreach (TEntity entity in m_entities.Values)
                    if (_finder(entity))
                    {
                        _result = entity;
                        return true;
                    }
            return false;
        }

        public virtual bool IsExist(string _id)
        {
            bool contains;
            lock (this) { contains = m_entities.ContainsKey(_id); }
            return contains;
        }

        /// <summary>
        /// These are the backing delegates for the six events. The fire methods read them under the
        /// same monitor that the Synchronized accessors take, so subscribing and firing never
        /// interleave.
        /// </summary>
        private TItemsChanged<TEntity> m_added;

        public event TItemsChanged<TEntity> Added
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_added += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_added -= value; }
        }

        private TItemsChanged<TEntity> m_changed;

        public event TItemsChanged<TEntity> Changed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_changed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_changed -= value; }
        }

        private TItemsChanged<TEntity> m_deleted;

        public event TItemsChanged<TEntity> Deleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_deleted += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_deleted -= value; }
        }

        /// <summary>
        /// The LL events carry the same entities as their typed counterparts, but in the form that
        /// Packer.Pack returns.
        /// </summary>
        private TItemsChangedLL m_added_ll;

        public event TItemsChangedLL AddedLL
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_added_ll += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_added_ll -= value; }
        }

        private TItemsChangedLL m_changed_ll;

        public event TItemsChangedLL ChangedLL
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_changed_ll += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_changed_ll -= value; }
        }

        private TItemsChangedLL m_deleted_ll;

        public event TItemsChangedLL DeletedLL
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_deleted_ll += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_deleted_ll -= value; }
        }

        /// <summary>
        /// Context that schedules mutations and snapshot requests; the cache strategy's timer uses
        /// it too. It is never null after construction, because a missing context is replaced by
        /// ProcessingCtxDef.
        /// </summary>
        private readonly IProcessingCtx m_processing_ctx;


        internal IProcessingCtx ProcessingCtx
        {
            get { return m_processing_ctx; }
        }

        /// <summary>
        /// Stores each entity under its ID (adding it if absent) as the value returned by _update,
        /// then hands each stored value to the fire strategy one at a time, all inside the
        /// collection lock. With the simple strategy this means Changed handlers run once per
        /// entity, each with a one-element array, while the lock is held.
        /// </summary>
        private void _changed_impl(params TEntity[] _entities)
        {
            lock (this)
                foreach (TEntity entity in _entities)
                {
                    TEntity value = _update(entity);
                    m_entities[entity.ID] = value;
                    m_fire_changes_strategy.fire_changed(value);
                }
        }

        /// <summary>
        /// Hook that lets a derived class decide what is stored for an incoming entity; the base
        /// returns the argument itself. It is also applied to entities being removed, to get the
        /// key to remove.
        /// </summary>
        protected virtual TEntity _update(TEntity entity)
        {
            return entity;
        }

        /// <summary>
        /// Splits the batch into new IDs, which are inserted here, and IDs already present, which
        /// go to _changed_impl so they get _update and a Changed event instead of Added. Example:
        /// with ID "1" stored, adding "1" and "2" inserts "2", raises Added with ["2"], and then
        /// Changed for "1".
        /// </summary>
        private void _added_impl(params TEntity[] _entities)
        {
            List<TEntity> changed = new List<TEntity>();
            List<TEntity> added = new List<TEntity>();

            lock (this)
                foreach (TEntity entity in _entities)
                {
                    TEntity r;
                    if (!m_entities.TryGetValue(entity.ID, out r))
                    {
                        m_entities.Add(entity.ID, entity);
                        added.Add(entity);
                    }
                    else
                        changed.Add(entity);
                }


            // Added is raised after the lock block is left, though the Synchronized fire method
            // takes the monitor again. It fires even when every entity was already present, in
            // which case the array is empty.
            _fire_added(added.ToArray());
            // Changes for IDs that already existed are handled after Added has gone out.
            _changed_impl(changed.ToArray());
        }


        private void _removed_impl(params TEntity[] _entities)
        {
            _removed_impl(true, _entities);
        }

        /// <summary>
        /// Removes by the key of _update(entity), so a derived _update that alters IDs changes what
        /// gets removed. Deleted carries the caller's entities as passed, whether or not each one
        /// was present.
        /// </summary>
        private void _removed_impl(bool _need_fire, params TEntity[] _entities)
        {
            lock (this)
                foreach (TEntity entity in _entities)
                    m_entities.Remove(_update(entity).ID);

            if (_need_fire)
                _fire_deleted(_entities);
        }

        /// <summary>
        /// The snapshot and the Clear happen inside one lock, so nothing can be added between them
        /// and then dropped without a Deleted event. ItemsCore re-enters the same monitor, which
        /// Monitor allows.
        /// </summary>
        private void _removed_all_impl()
        {
            TEntity[] items;
            lock (this)
            {
                items = ItemsCore;
                m_entities.Clear();
            }
            _fire_deleted(items);
        }

        /// <summary>
        /// Invokes each subscriber separately, so an exception in one is traced and the remaining
        /// subscribers still run. A null delegate means there are no subscribers.
        /// </summary>
        private static void _fire_impl(TEntity[] _entities, TItemsChanged<TEntity> _delegate)
        {
            if (ReferenceEquals(_delegate, null)) return;
            TItemsChanged<TEntity> _action;
            foreach (Delegate sink in _delegate.GetInvocationList())
            {
                _action = (TItemsChanged<TEntity>) sink;

                try
                {
                    _action(_entities);
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Calls Packer.Pack again for every subscriber instead of once per event.
        /// </summary>
        private static void _fire_impl(TEntity[] _entities, TItemsChangedLL _delegate)
        {
            if (ReferenceEquals(_delegate, null)) return;
            TItemsChangedLL _action;
            foreach (Delegate sink in _delegate.GetInvocationList())
            {
                _action = (TItemsChangedLL) sink;

                try
                {
                    _action(Packer.Pack(_entities));
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Synchronized puts firing under the instance monitor, so notifications from different
        /// threads do not overlap. A subscriber that blocks also holds up every writer, since
        /// writers take the same lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void _fire_added_impl(TEntity[] _entities)
        {
            _fire_impl(_entities, m_added);
            _fire_impl(_entities, m_added_ll);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void _fire_changed_impl(TEntity[] _entities)
        {
            _fire_impl(_entities, m_changed);
            _fire_impl(_entities, m_changed_ll);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void _fire_deleted_impl(TEntity[] _entities)
        {
            _fire_impl(_entities, m_deleted);
            _fire_impl(_entities, m_deleted_ll);
        }

        /// <summary>
        /// Flushing first lets the cache strategy send pending changes ahead of this Added event.
        /// </summary>
        private void _fire_added(TEntity[] _entities)
        {
            m_fire_changes_strategy.flush();
            _fire_added_impl(_entities);
        }

        /// <summary>
        /// Both strategies call this to raise Changed; it bypasses the strategy, so calling it
        /// directly skips any batching.
        /// </summary>
        internal void _fire_real_changed(TEntity[] _entities)
        {
            _fire_changed_impl(_entities);
        }

        private void _fire_deleted(TEntity[] _entities)
        {
            m_fire_changes_strategy.flush();
            _fire_deleted_impl(_entities);
        }

        /// <summary>
        /// Decides when Changed is raised: fire_changed receives each stored value, and flush
        /// forces out anything held back before Added or Deleted.
        /// </summary>
        private interface IFireStrategy : IDisposable
        {
            void flush();

            void fire_changed(params TEntity[] _entities);
        }

        /// <summary>
        /// Raises Changed at once, on the thread and inside the lock of _changed_impl; flush and
        /// Dispose have nothing to do.
        /// </summary>
        private sealed class SimpleFireStrategy : IFireStrategy
        {
            private readonly BaseCollectionItems<TEntity> m_master;

            public SimpleFireStrategy(BaseCollectionItems<TEntity> _master)
            {
                m_master = _master;
            }

            void IFireStrategy.flush()
            {
            }

            void IDisposable.Dispose()
            {
            }
            void IFireStrategy.fire_changed
            (params TEntity[] _entities)
            {
                m_master._fire_real_changed(_entities);
            }
        }//SimpleFireStrategy

        /// <summary>
        /// Keeps the latest clone for each ID and lets a timer send them as one Changed batch every
        /// m_timeout milliseconds. Example: with a 100 ms period, three changes to ID "7" and one
        /// to "8" inside one period give a single Changed event with two entities, the last "7" and
        /// the "8".
        /// </summary>
        private sealed class CacheFireStrategy : IFireStrategy
        {
            private readonly BaseCollectionItems<TEntity> m_master;

            private readonly Dictionary<string, TEntity> m_items
                = new Dictionary<string, TEntity>();

            private readonly Timer m_timer;
            private readonly int m_timeout;
            private readonly bool m_need_flush_before_add_del;
            private volatile bool disposed;

            public CacheFireStrategy(BaseCollectionItems<TEntity> _master, int time_out, bool _need_flush_before_add_del)
            {
                m_timeout = time_out;
                m_need_flush_before_add_del = _need_flush_before_add_del;
                m_master = _master;
                // The timer callback does not flush by itself; it posts check_for_flush to the
                // collection's processing context, so the flush runs wherever the collection's
                // other work runs.
                m_timer =
                    new Timer((o) => m_master.ProcessingCtx.Async(check_for_flush), null, m_timeout, m_timeout);
                    // раз в quants - миллисекунд попробуем заслать то, что батчь собрался
            }

            /// <summary>
            /// The volatile flag makes a second Dispose return at once; the timer is released
            /// through Utils.Dispose.
            /// </summary>
            void IDisposable.Dispose()
            {
                if (disposed) return;
                disposed = true;
                Utils.Dispose(m_timer, 5000);
            }

            /// <summary>
            /// Returns without firing when nothing is pending. Otherwise it sends all pending
            /// clones in one array and empties the cache, with both locks held so fire_changed
            /// cannot add entries midway.
            /// </summary>
            void check_for_flush()
            {
                lock (m_master) // the collection's lock first, as in _changed_impl
                lock (this)
                {
                    if (m_items.Count == 0) return;
                    m_master._fire_real_changed(m_items.Values.ToArray());
                    m_items.Clear();
                }
            }

            /// <summary>
            /// Does nothing unless the collection was built with flushing before add/delete; the
            /// three-argument constructor path passes true.
            /// </summary>
            void IFireStrategy.flush()
            {
                if (m_need_flush_before_add_del)
                    check_for_flush();
                // при удалении данных - если хотим обработать консистентно, 
                // округляя последнюю изменившуююся котировку до размера бача,
                // надо распостранить очистку кеша на всю аггрегацию
            }

            /// <summary>
            /// Stores a clone instead of the live entity, so later edits to the stored object do
            /// not alter what the batch reports. A newer change to the same ID overwrites the older
            /// one.
            /// </summary>
            void IFireStrategy.fire_changed(
                params TEntity[] _entities)
            {
                lock (this)
                    foreach (TEntity entity in _entities)
                        m_items[entity.ID] = entity.Clone();
            }
        } // CacheFireStrategy

        /// <summary>
        /// Fallback context that runs each lambda at once on the calling thread, which makes every
        /// mutator synchronous.
        /// </summary>
        private sealed class ProcessingCtxDef : IProcessingCtx
        {
            void IProcessingCtx.Async(TVoidFunc _lamda)
            {
                _lamda();
            }
        }// ProcessingCtxDef

        /// <summary>
        /// Every access in this class takes lock(this); derived code that touches the dictionary
        /// needs that same lock to stay consistent with the readers above.
        /// </summary>
        protected readonly Dictionary<string, TEntity> m_entities = new Dictionary<string, TEntity>();

        private readonly IFireStrategy m_fire_changes_strategy;

        protected volatile bool disposed;

        /// <summary>
        /// Defaults to the simple strategy.
        /// </summary>
        protected BaseCollectionItems(IProcessingCtx _ctx)
            : this(_ctx, true)
        {
        }

        /// <summary>
        /// Choosing the cache strategy here fixes the period at 100 ms and turns on flushing before
        /// Added and Deleted.
        /// </summary>
        protected BaseCollectionItems(IProcessingCtx _ctx, bool _simple_fire_strategy)
            : this(_ctx, _simple_fire_strategy, 100, true)
        {
        }

        /// <summary>
        /// A null context is replaced by ProcessingCtxDef. _time_out and _need_flush_before_add_del
        /// only matter when the cache strategy is chosen.
        /// </summary>
        protected BaseCollectionItems(IProcessingCtx _ctx,
                                      bool _simple_fire_strategy,
                                      int _time_out,
                                      bool _need_flush_before_add_del)
        {
            m_processing_ctx = _ctx ?? new ProcessingCtxDef();
            if (_simple_fire_strategy)
            {
                m_fire_changes_strategy = new SimpleFireStrategy(this);
            }
            else
            {
                m_fire_changes_strategy = new CacheFireStrategy(this, _time_out, _need_flush_before_add_del);
            }
        }

        /// <summary>
        /// Delivers a snapshot of all entities to one sink, scheduled through the processing
        /// context.
        /// </summary>
        public void RequestAllEntities(TItemsChanged<TEntity> _sink)
        {
            m_processing_ctx.Async(() => _request_entities(_sink));
        }

        /// <summary>
        /// The sink is called after the lock is released, so it may call back into the collection.
        /// </summary>
        protected virtual void _request_entities(TItemsChanged<TEntity> _sink)
        {
            TEntity[] _entities;
            lock (this)
            {
                _entities = new TEntity[m_entities.Values.Count];
                m_entities.Values.CopyTo(_entities, 0);
            }

            _sink(_entities);
        }


        /// <summary>
        /// _changed, _added, _removed and _removed_all capture the array and schedule the work;
        /// with the default context they finish before returning.
        /// </summary>
        protected void _changed(params TEntity[] _entities)
        {
            m_processing_ctx.Async(() => _changed_impl(_entities));
        }

        protected void _added(params TEntity[] _entities)
        {
            m_processing_ctx.Async(() => _added_impl(_entities));
        }

        protected void _removed(params TEntity[] _entities)
        {
            m_processing_ctx.Async(() => _removed_impl(_entities));
        }


        /// <summary>
        /// Unlike the other mutators, this one bypasses the processing context, runs on the
        /// caller's thread and raises no Deleted event.
        /// </summary>
        protected void _removed_no_fire(params TEntity[] _entities)
        {
            _removed_impl(false, _entities);
        }


        protected void _removed_all()
        {
            m_processing_ctx.Async(_removed_all_impl);
        }

        /// <summary>
        /// Only the fire strategy is released; subscribers and stored entities stay. With the cache
        /// strategy, changes still waiting in the cache are not sent.
        /// </summary>
        public virtual void Dispose()
        {
            if (disposed) return;
            disposed = true;
            m_fire_changes_strategy.Dispose();
        }
    }// BaseCollectionItems
}
