/*
 * Wraps one sqlite-net table per model type behind IRepositoryAsync<T>, reading the async
 * connection from the injected ISQLiteDBConnection on every access. Reads and UpdateAsync call
 * sqlite-net or SQLiteNetExtensions directly and let any exception reach the caller. Insert and
 * delete calls share one pattern: a first try, then table creation and a second try inside nested
 * catch blocks, so a table that was never created is made on the first write. Subclasses build
 * their own queries on the protected Database property, so they work on the same connection.
 */
using JalvaTro.Core.Classes;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalvaTro.Core.DataProvider
{
    using SQLite;
    using SQLiteNetExtensionsAsync.Extensions;
    using GalroVan.Data;

    /// <summary>
    /// Generic SQLite repository for one model type. Write and delete calls retry once after
    /// creating the table, then log, report to App Center and either swallow the error or throw,
    /// depending on JalvaTroDebug.HideDbErrors.
    /// </summary>
    public class RepositoryAsync<T> : IRepositoryAsync<T> where T : BaseModel, new()
    {
        #region Private properties

        /// <summary>
        /// Read through dbConnection on each access instead of being cached, so the connection the
        /// injected object holds at call time is the one used.
        /// </summary>
        protected SQLiteAsyncConnection Database
        {
            get { return dbConnection.Database; }
        }

        protected ISQLiteDBConnection dbConnection { get; set; }

        #endregion

       #region Constructors
        public RepositoryAsync(ISQLiteDBConnection connection)
        {
            dbConnection = connection;
        }
        #endregion

        #region Public virtual methods
        /// <summary>
        /// Creates the table for T if it does not exist; reads have no retry of their own, so this
        /// call or a first write must have made the table before any read.
        /// </summary>
        public virtual async Task InitializeAsync()
        {
            await Database.CreateTableAsync<T>();
        }
        #endregion

        #region Read methods

        public async Task<List<T>> GetAsync()
        {
            return await Database.Table<T>().ToListAsync();
        }

        /// <summary>
        /// A null predicate returns every row; otherwise sqlite-net turns the expression into a
        /// WHERE clause, so it may only use members and operations that library can translate.
        /// </summary>
        public async Task<List<T>> GetListAsync(Expression<Func<T, bool>> predicate = null)
        {
            var query = Database.Table<T>();

            if (predicate != null)
            {
                query = query.Where(predicate);
            }

            return await query.ToListAsync();
        }

        /// <summary>
        /// Loads rows and their relationship properties through SQLiteNetExtensions; a null
        /// predicate loads all rows, which is how the parameterless GetWithChildrenAsync is built.
        /// </summary>
        public async Task<List<T>> GetWithChildren(Expression<Func<T, bool>> predicate = null)
        {
            return await Database.GetAllWithChildrenAsync<T>(predicate);
        }

        public async Task<List<T>> GetWithChildrenAsync()
        {
            return await Database.GetAllWithChildrenAsync<T>(null);
        }

        /// <summary>
        /// Looks up by primary key; sqlite-net's FindAsync gives null, not an exception, when no
        /// row has that key.
        /// </summary>
        public async Task<T> GetAsync(int id)
        {
            return await Database.FindAsync<T>(id);
        }

        public async Task<T> GetWithChildrenAsync(int id)
        {
            return await Database.FindWithChildrenAsync<T>(id);
        }

        /// <summary>
        /// Takes the first row matching the predicate and then fills its relationship properties in
        /// place; with no match it returns null without a second query.
        /// </summary>
        public async Task<T> GetWithChildrenAsync(Expression<Func<T, bool>> predicate)
        {
            var result = await Database.FindAsync<T>(predicate);

            if (result != null)
            {
                await Database.GetChildrenAsync(result);
            }

            return result;
        }

        /// <summary>
        /// Same first-match lookup as above, but relationship properties are left unloaded.
        /// </summary>
        public async Task<T> Get(Expression<Func<T, bool>> predicate)
        {
            return await Database.FindAsync<T>(predicate);
        }

        #endregion


        #region Write methods

        /// <summary>
        /// InsertOrReplace means an entity whose primary key is already stored overwrites that row
        /// instead of failing. The result is sqlite-net's changed-row count; when both tries fail
        /// and errors are hidden the caller gets 0.
        /// </summary>
        public async Task<int> InsertAsync(T entity)
        {
            try
            {
                return await Database.InsertOrReplaceAsync(entity);
            }
            catch
            {
                // Second try: wait 250 ms, create the table if it is missing, wait 250 ms again
                // and repeat the insert, so a failing call spends half a second here before the
                // error path.
                try
                {
                    await Task.Delay(250);
                    await Database.CreateTableAsync<T>();
                    await Task.Delay(250);
                    return await Database.InsertOrReplaceAsync(entity);
                }
                catch (Exception ex1)
                {
                    Crashes.TrackError(ex1);
                    Log.Error(string.Format("{0} InsertAsync : {1}", GetType(), ex1.Message));

                    // Hidden errors become two analytics events, one generic and one naming the
                    // entity type, and are then swallowed; otherwise only the message is carried
                    // into a new WriteDataProviderException.
                    if (JalvaTroDebug.HideDbErrors)
                    {
                        Analytics.TrackEvent("WriteDataProviderException");
                        Analytics.TrackEvent(string.Format("WriteDataProviderException {0}", entity.GetType().ToString()));

                        return 0;
                    }
                    else
                    {
                        throw new WriteDataProviderException(ex1.Message);
                    }
                }
            }

        }
        /// <summary>
        /// Uses plain inserts rather than insert-or-replace, so a row whose primary key is already
        /// stored fails both tries.
        /// </summary>
        public async Task<int> InsertAllAsync(List<T> entity)
        {
            try
            {
                return await Database.InsertAllAsync(entity);
            }
            catch
            {
                try
                {
                    await Task.Delay(250);
                    await Database.CreateTableAsync<T>();
                    await Task.Delay(250);
                    return await Database.InsertAllAsync(entity);
                }
                catch (Exception ex1)
                {
                    Log.Error(string.Format("{0} InsertAllAsync : {1}", GetType(), ex1.Message));
                    Crashes.TrackError(ex1);

                    if (JalvaTroDebug.HideDbErrors)
                    {
                        Analytics.TrackEvent("WriteDataProviderException");
                        // Here entity is the list, so the second event names the List type rather
                        // than T.
                        Analytics.TrackEvent(string.Format("WriteDataProviderException {0}", entity.GetType().ToString()));

                        return 0;
                    }
                    else
                    {

                        throw new WriteDataProviderException(ex1.Message);
                    }


                }
            }
           
        }

        /// <summary>
        /// Up to three tries: the first as is, the second right after creating the table, the third
        /// after 500 ms, table creation and 500 ms more. The true flag makes SQLiteNetExtensions
        /// save related objects along relationships marked for cascade.
        /// </summary>
        public async Task InsertWithChildrenAsync(T entity)
        {
            try
            {
                await Database.InsertOrReplaceWithChildrenAsync(entity, true);
            }
            catch
            {
                try
                {
                    await Database.CreateTableAsync<T>();
                    await Database.InsertOrReplaceWithChildrenAsync(entity, true);
                }
                catch (Exception innerException)
                {
                    // A second failure is only logged, as exception 1, and not sent to Crashes;
                    // only a third failure reaches the reporting path below.
                    try
                    {
                        Log.Error(string.Format("{0} InsertWithChildrenAsync exception 1 : {1}", GetType(), innerException.Message));
                        await Task.Delay(500);
                        await Database.CreateTableAsync<T>();
                        await Task.Delay(500);
                        await Database.InsertOrReplaceWithChildrenAsync(entity, true);
                    }
                    catch (Exception ex1)
                    {
                        Log.Error(string.Format("{0} InsertWithChildrenAsync : {1}", GetType(), ex1.Message));
                        Crashes.TrackError(ex1);

                        if (JalvaTroDebug.HideDbErrors)
                        {
                            Analytics.TrackEvent("WriteDataProviderException");
                            Analytics.TrackEvent(string.Format("WriteDataProviderException {0}", entity.GetType().ToString()));
                            return;
                        }
                        else
                        {

                            throw new WriteDataProviderException(ex1.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the list and its related objects in one call, with the same two-try pattern as
        /// InsertAsync.
        /// </summary>
        public async Task InsertAllWithChildrenAsync(List<T> entity)
        {
            try
            {
                await Database.InsertOrReplaceAllWithChildrenAsync(entity, true);
            }
            catch
            {
                try
                {
                    await Task.Delay(250);
                    await Database.CreateTableAsync<T>();
                    await Task.Delay(250);
                    await Database.InsertOrReplaceAllWithChildrenAsync(entity, true);
                }
                catch (Exception ex1)
                {
                    Log.Error(string.Format("{0} InsertOrReplaceAllWithChildrenAsync : {1}", GetType(), ex1.Message));
                    
                    Crashes.TrackError(ex1);


                    if (JalvaTroDebug.HideDbErrors)
                    {
                        Analytics.TrackEvent("WriteDataProviderException");
                        Analytics.TrackEvent(string.Format("WriteDataProviderException {0}", entity.GetType().ToString()));
                        return;
                    }
                    else
                    {

                        throw new WriteDataProviderException(ex1.Message);
                    }


                }
            }
        }

        /// <summary>
        /// No retry or error handling; exceptions propagate, and the returned count is 0 when no
        /// row has the entity's primary key.
        /// </summary>
        public async Task<int> UpdateAsync(T entity)
        {
            return await Database.UpdateAsync(entity);
        }

        /// <summary>
        /// Deletes the row matching the entity's primary key; a count of 0 when none matches is a
        /// normal result, not an error.
        /// </summary>
        public async Task<int> DeleteAsync(T entity)
        {
            try
            {
                return await Database.DeleteAsync(entity);
            }
            catch 
            {
                try
                {
                    await Task.Delay(250);
                    await Database.CreateTableAsync<T>();
                    await Task.Delay(250);
                    return await Database.DeleteAsync(entity);
                }
                catch (Exception ex1)
                {
                    Log.Error(string.Format("{0} DeleteAsync : {1}", GetType(), ex1.Message));
                    Crashes.TrackError(ex1);

                    if (JalvaTroDebug.HideDbErrors)
                    {
                        Analytics.TrackEvent("DeleteDataProviderException");
                        Analytics.TrackEvent(string.Format("DeleteDataProviderException {0}", entity.GetType().ToString()));
                        return 0;
                    }
                    else
                    {

                        throw new DeleteDataProviderException(ex1.Message);
                    }


                }
            }
        }

        /// <summary>
        /// With recursive true, SQLiteNetExtensions also deletes related objects marked for cascade
        /// delete; the task returns no count, so the caller cannot tell how many rows went.
        /// </summary>
        public async Task DeleteAsync(T entity,bool recursive)
        {
            try
            {
                 await Database.DeleteAsync(entity, recursive);
            }
            catch
            {
                try
                {
                    await Task.Delay(250);
                    await Database.CreateTableAsync<T>();
                    await Task.Delay(250);
                    await Database.DeleteAsync(entity, recursive);
                }
                catch (Exception ex1)
                {
                    Log.Error(string.Format("{0} DeleteAsync recursive : {1}", GetType(), ex1.Message));
                    Crashes.TrackError(ex1);
                    if (JalvaTroDebug.HideDbErrors)
                    {
                        Analytics.TrackEvent("DeleteDataProviderException");
                        Analytics.TrackEvent(string.Format("DeleteDataProviderException {0}", entity.GetType().ToString()));
                        return ;
                    }
                    else
                    {

                        throw new DeleteDataProviderException(ex1.Message);
                    }


                }
            }
        }

        /// <summary>
        /// Always recursive; each entity in the list is removed by primary key together with its
        /// cascading children.
        /// </summary>
        public async Task DeleteAllAsync(List<T> entity)
        {
            try
            {
                await Database.DeleteAllAsync(entity, true);
            }
            catch
            {
                try
                {
                    await Task.Delay(250);
                    await Database.CreateTableAsync<T>();
                    await Task.Delay(250);
                    await Database.DeleteAllAsync(entity, true);
                }
                catch (Exception ex1)
                {
                    Log.Error(string.Format("{0} DeleteAllAsync entity : {1}", GetType(), ex1.Message));
                    Crashes.TrackError(ex1);

                    if (JalvaTroDebug.HideDbErrors)
                    {
                        Analytics.TrackEvent("DeleteDataProviderException");
                        Analytics.TrackEvent(string.Format("DeleteDataProviderException {0}", entity.GetType().ToString()));
                        return ;
                    }
                    else
                    {

                        throw new DeleteDataProviderException(ex1.Message);
                    }

        
                }
            }

        }

        /// <summary>
        /// Loads every row without children, then hands that list to the recursive delete, so
        /// related objects go only along cascade relationships. On the retry the list is read again
        /// after table creation; a newly created table gives an empty list and nothing is deleted.
        /// </summary>
        public async Task DeleteAllAsync()
        {
            try
            {
                var lst = await GetAsync();
                await Database.DeleteAllAsync(lst, true);
            }
            catch
            {
                try
                {
                    await Task.Delay(250);
                    await Database.CreateTableAsync<T>();
                    await Task.Delay(250);
                    var lst = await GetAsync();
                    await Database.DeleteAllAsync(lst, true);
                }
                catch (Exception ex1)
                {
                    Log.Error(string.Format("{0} DeleteAllAsync : {1}", GetType(), ex1.Message));
                    Crashes.TrackError(ex1);

                    if (JalvaTroDebug.HideDbErrors)
                    {
                        Analytics.TrackEvent("DeleteDataProviderException");
                        // This event names the repository type, not the model type, since no
                        // single entity is at hand.
                        Analytics.TrackEvent(string.Format("DeleteDataProviderException {0}", GetType().ToString()));
                        return ;
                    }
                    else
                    {

                        throw new DeleteDataProviderException(ex1.Message);
                    }


                }
            }
        }

        #endregion
    }
}
