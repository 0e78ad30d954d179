/*
 * Stores post-data sync tasks and moves them between statuses, mapping between PostDataSyncTask
 * and its table model with AutoMapper. Pending and Failed tasks are switched to Active in bulk,
 * and Failed ones also get their RetryCount raised. Active tasks are then read in two separate
 * groups split by RetryCount: zero, or above zero. Delete and UpdateSyncTaskStatusAsync look a row
 * up by its Guid.
 */
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Sync;
using WorkfloPlus.Core.Repositories.TableModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;

namespace WorkfloPlus.Core.Repositories {
	public class PostDataSyncTaskRepository : IPostDataSyncTaskRepository {
		
		private readonly IDataStoreAsync _dataStoreAsync;
		private readonly IMapper _mapper;

		public PostDataSyncTaskRepository(IDataStoreAsync dataStoreAsync, IMapper mapper) {
			_dataStoreAsync = dataStoreAsync;
			_mapper = mapper;
		}

		public async Task Insert(PostDataSyncTask syncTask) {
			var syncTaskTableModel = _mapper.Map<PostDataSyncTaskTableModel>(syncTask);

			await _dataStoreAsync.InsertAsync(syncTaskTableModel);
		}

		public async Task Delete(System.Guid syncTaskId) {
			var postDataSyncTask = await _dataStoreAsync.FindAsync<PostDataSyncTaskTableModel>(syncTaskId);

			await _dataStoreAsync.DeleteAsync(postDataSyncTask);
		}

		public async Task UpdateSyncTaskStatusAsync(System.Guid syncTaskId, SyncTaskStatus syncTaskStatus) {
			var postDataSyncTask = await _dataStoreAsync.FindAsync<PostDataSyncTaskTableModel>(syncTaskId);
			// An unknown id is ignored instead of throwing.
			if (postDataSyncTask != null) {
				postDataSyncTask.Status = syncTaskStatus;
				await _dataStoreAsync.UpdateAsync(postDataSyncTask);
			}
		}

		public async Task<bool> HasPendingSyncTasksAsync() {
			return await _dataStoreAsync.AnyAsync<PostDataSyncTaskTableModel>(s => s.Status == SyncTaskStatus.Pending);
		}

		public async Task<IList<PostDataSyncTask>> ActivatePendingSyncTasksForProcessingAsync() {
			// Tasks that are already Active are read as well, so tasks left Active by an earlier
			// activation are returned again along with the newly activated Pending ones.
			var syncTasks = await _dataStoreAsync.ReadAsync<PostDataSyncTaskTableModel>(x =>
				x.Status == SyncTaskStatus.Pending || x.Status == SyncTaskStatus.Active);

			// The write is skipped when nothing matched, but the empty list is still mapped and
			// returned.
			if (syncTasks.Count > 0) {
				foreach (var syncTaskModel in syncTasks) {
					syncTaskModel.Status = SyncTaskStatus.Active;
				}

				await _dataStoreAsync.UpdateAllAsync(syncTasks);
			}

			return _mapper.Map<IList<PostDataSyncTask>>(syncTasks);
		}

		public async Task<IList<PostDataSyncTask>> GetActiveSyncTasksThatHavePreviouslyFailedAsync() {
			var syncTasks = await _dataStoreAsync.ReadAsync<PostDataSyncTaskTableModel>(x =>
				x.Status == SyncTaskStatus.Active && x.RetryCount > 0);

			return _mapper.Map<IList<PostDataSyncTask>>(syncTasks);
		}

		public async Task<IList<PostDataSyncTask>> ActivateFailedSyncTasksForProcessingAsync() {
			var syncTasks = await _dataStoreAsync.ReadAsync<PostDataSyncTaskTableModel>(x => x.Status == SyncTaskStatus.Failed);

			if (syncTasks.Count > 0) {
				foreach (var syncTaskModel in syncTasks) {
					syncTaskModel.Status = SyncTaskStatus.Active;
					// RetryCount counts each Failed-to-Active reactivation. For example, a task
					// reactivated twice has RetryCount 2, so it falls in the "previously failed"
					// Active group rather than the RetryCount == 0 one.
					syncTaskModel.RetryCount++;
				}

				await _dataStoreAsync.UpdateAllAsync(syncTasks);
			}

			return _mapper.Map<IList<PostDataSyncTask>>(syncTasks);
		}

		public async Task<IList<PostDataSyncTask>> GetActiveSyncTasksThatHaveNotPreviouslyFailedAsync() {
			var syncTasks = await _dataStoreAsync.ReadAsync<PostDataSyncTaskTableModel>(x =>
				x.Status == SyncTaskStatus.Active && x.RetryCount == 0);

			return _mapper.Map<IList<PostDataSyncTask>>(syncTasks);
		}

		public async Task<bool> HasOutstandingSyncTasksAsync() {
			// Unlike HasPendingSyncTasksAsync, this counts rows of any status, including Active
			// and Failed.
			return await _dataStoreAsync.AnyAsync<PostDataSyncTaskTableModel>();
		}
	}
}
