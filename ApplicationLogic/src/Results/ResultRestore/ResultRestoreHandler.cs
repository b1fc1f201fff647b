/*
 * Registers what is needed to rebuild the frozen results of app nodes and runs the matching backup
 * and restore jobs. CreateResultBackupFile and CreateShadowBackupFiles first store an info in
 * RestoreInfoDict through AddInfo, then queue a job that fills in its BackupFile, so that field
 * stays null until the job has run. RestoreResultsAsync queues jobs that restore tables into the
 * database and insert rebuilt results into the node's app. Every job is chained onto the single
 * task _jobQueue, so jobs run one after another on the thread pool, and a failing job is recorded
 * in JobExceptions instead of stopping the chain. _lock guards RestoreInfoDict and _jobQueue,
 * while _pendingJobs and _runningNodeJobs count queued work for IsBusy, IsRestoreJobRunningForNode
 * and WaitForJobsAsync.
 */
using System.Collections.Concurrent;
using System.Xml.Serialization;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using NordaRa.Common;
using NordaRa.GeneralTypes;

namespace ApplicationLogic.Results.ResultRestore
{
    /// <summary>
    /// Backs up the results of frozen apps (tables as database backups, charts as XML files in the backup location,
    /// texts in the info itself) and restores them, e.g. after the project was loaded. The restore infos are saved with
    /// the project (RestoreInfoDict, by node ID). Backup and restore jobs run one after the other in the background.
    /// </summary>
    [Serializable]
    public class ResultRestoreHandler
    {
        private static readonly NLog.Logger _Logger = NLog.LogManager.GetLogger("OA");
        /// <summary>
        /// Chart backups are written to the backup location under names of the form nodeID_guid
        /// plus this extension.
        /// </summary>
        public const string ChartBackupFileExtension = ".oachart";

        /// <summary>
        /// Restore infos by node ID.
        /// </summary>
        public SerializableDictionary<string, List<BaseResultRestoreInfo>> RestoreInfoDict { get; set; } = new SerializableDictionary<string, List<BaseResultRestoreInfo>>();

        /// <summary>
        /// Failed jobs since the last ClearJobExceptions, by "nodeID/resultName".
        /// </summary>
        [XmlIgnore]
        public ConcurrentDictionary<string, Tuple<BaseResultRestoreInfo, Exception>> JobExceptions { get; } = new ConcurrentDictionary<string, Tuple<BaseResultRestoreInfo, Exception>>();

        /// <summary>
        /// Guards RestoreInfoDict and every read or replacement of _jobQueue.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Tail of the job chain: each queued job continues the current tail and becomes the new
        /// tail.
        /// </summary>
        private Task _jobQueue = Task.CompletedTask;
        /// <summary>
        /// Jobs queued but not yet finished; it goes up in QueueJob and down in the job's finally
        /// block.
        /// </summary>
        private int _pendingJobs;
        /// <summary>
        /// Unfinished jobs per node ID, with a null node ID counted under the empty string; an
        /// entry stays at 0 once its jobs are done.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _runningNodeJobs = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// True while backup or restore jobs are queued or running.
        /// </summary>
        [XmlIgnore]
        public bool IsBusy => Volatile.Read(ref _pendingJobs) > 0;

        public ResultRestoreHandler()
        {
        }

        /// <summary>
        /// After loading: the dictionary exists and holds no empty entries.
        /// </summary>
        public void RebuildAfterLoad(Project project)
        {
            RestoreInfoDict ??= new SerializableDictionary<string, List<BaseResultRestoreInfo>>();
            // The keys are copied first because removing entries while enumerating Keys directly
            // would throw.
            foreach (string key in RestoreInfoDict.Keys.ToList())
            {
                if (RestoreInfoDict[key] == null || RestoreInfoDict[key].Count == 0)
                {
                    RestoreInfoDict.Remove(key);
                }
            }
        }

        public List<BaseResultRestoreInfo> GetRestoreInfos(string nodeID)
        {
            lock (_lock)
            {
                if (nodeID != null && RestoreInfoDict != null && RestoreInfoDict.TryGetValue(nodeID, out var infos))
                {
                    // Returns a copy, so callers can enumerate it while AddInfo changes the stored
                    // list under the lock.
                    return infos.ToList();
                }
                return new List<BaseResultRestoreInfo>();
            }
        }

        public bool IsRestoreJobRunningForNode(string nodeID)
        {
            return nodeID != null && _runningNodeJobs.TryGetValue(nodeID, out int count) && count > 0;
        }

        public void ClearJobExceptions()
        {
            JobExceptions.Clear();
        }

        /// <summary>
        /// Forgets all restore infos of the node and returns the backup files (names in the backup location) they used.
        /// </summary>
        public List<string> ClearNodeResults(string nodeID)
        {
            List<string> files = new List<string>();
            lock (_lock)
            {
                // Removes the node's whole list; deleting the returned files is left to the
                // caller.
                if (nodeID == null || RestoreInfoDict == null || !RestoreInfoDict.TryGetValue(nodeID, out var infos))
                {
                    return files;
                }
                RestoreInfoDict.Remove(nodeID);
                foreach (BaseResultRestoreInfo info in infos)
                {
                    // Text infos give null here and are skipped; a file shared by several infos is
                    // listed once.
                    string file = GetBackupFile(info);
                    if (!string.IsNullOrWhiteSpace(file) && !files.Contains(file))
                    {
                        files.Add(file);
                    }
                }
            }
            return files;
        }

        private static string GetBackupFile(BaseResultRestoreInfo info)
        {
            // Only table, shadow table and chart infos reference a backup file.
            return info switch
            {
                TableResultRestoreInfo t => t.BackupFile,
                ShadowTableRestoreInfo s => s.BackupFile,
                ChartResultRestoreInfo c => c.BackupFile,
                _ => null
            };
        }

        private void AddInfo(BaseResultRestoreInfo info)
        {
            lock (_lock)
            {
                RestoreInfoDict ??= new SerializableDictionary<string, List<BaseResultRestoreInfo>>();
                if (!RestoreInfoDict.TryGetValue(info.NodeID, out var infos))
                {
                    infos = new List<BaseResultRestoreInfo>();
                    RestoreInfoDict[info.NodeID] = infos;
                }
                // An earlier info of the same runtime type that equals the new one is dropped, so
                // registering a result again keeps a single entry, the new one at the end.
                infos.RemoveAll(i => i.GetType() == info.GetType() && i.Equals(info));
                infos.Add(info);
            }
        }

        #region Backup

        /// <summary>
        /// Registers the restore info of a table, chart or text result and queues the job writing its backup.
        /// </summary>
        public void CreateResultBackupFile(Project project, BaseResult result, string nodeID, AppNodeHandler node, int index)
        {
            // Any other result type gets neither an info nor a job.
            switch (result)
            {
                case TableReferenceResult tableResult:
                    {
                        // BackupFile starts as null and is set by the queued job once BackupTable
                        // returns.
                        var info = new TableResultRestoreInfo(null, nodeID, tableResult.Name)
                        {
                            Index = index,
                            TableName = tableResult.TableName,
                            FunctionName = tableResult.FunctionName,
                            SourceParameter = tableResult.SourceParameter,
                            Layout = tableResult.Layout
                        };
                        AddInfo(info);
                        // The lambda captures the same info object that is already in
                        // RestoreInfoDict, so the stored info receives the file name when the job
                        // runs.
                        QueueJob(info, () => info.BackupFile = project.Database.BackupTable(info.TableName));
                    }
                    break;
                case ChartResult chartResult:
                    {
                        var info = new ChartResultRestoreInfo(null, nodeID, chartResult.Name)
                        {
                            Index = index,
                            FunctionName = chartResult.FunctionName,
                            RequiredReferences = new HashSet<PropertyReference>()
                        };
                        // Only a reference to a different node is recorded;
                        // GetRequiredShadowBackupRefs later reads these references.
                        if (chartResult.DataObject is ChartDataObject chartData && chartData.Reference is not null
                            && !chartData.Reference.IsNullReference && chartData.Reference.NodeID != nodeID)
                        {
                            info.RequiredReferences.Add(chartData.Reference);
                        }
                        AddInfo(info);
                        QueueJob(info, () =>
                        {
                            // Each backup gets a unique name: node "N1" gives "N1_" followed by 32
                            // hex digits and ".oachart", because the N format drops the hyphens.
                            string file = $"{nodeID}_{Guid.NewGuid():N}{ChartBackupFileExtension}";
                            File.WriteAllText(Path.Combine(project.Database.GetBackupLocation(), file),
                                XMLFunctions.ObjectToString(chartResult, typeof(ChartResult), Application.EXTRA_TYPES));
                            // Set only after the write succeeds, so a failed write leaves
                            // BackupFile null.
                            info.BackupFile = file;
                        });
                    }
                    break;
                case TextResult textResult:
                    {
                        // The text is captured now, synchronously; the empty job below still
                        // counts in the pending and per-node counts and in the progress.
                        var info = new TextResultRestoreInfo(textResult.DataObject?.Value as string, nodeID, textResult.Name)
                        {
                            Index = index,
                            FunctionName = textResult.FunctionName
                        };
                        AddInfo(info);
                        // nothing to write, the text is kept in the info
                        QueueJob(info, () => { });
                    }
                    break;
            }
        }

        /// <summary>
        /// References of tables the frozen charts need and that no table backup covers yet.
        /// </summary>
        public HashSet<PropertyReference> GetRequiredShadowBackupRefs()
        {
            HashSet<PropertyReference> refs = new HashSet<PropertyReference>();
            lock (_lock)
            {
                if (RestoreInfoDict == null)
                {
                    return refs;
                }
                // Infos of all nodes are flattened, so a table backup held by any node can cover a
                // chart's reference.
                List<BaseResultRestoreInfo> all = RestoreInfoDict.Values.SelectMany(l => l).ToList();
                foreach (ChartResultRestoreInfo chartInfo in all.OfType<ChartResultRestoreInfo>())
                {
                    if (chartInfo.RequiredReferences == null)
                    {
                        continue;
                    }
                    foreach (PropertyReference reference in chartInfo.RequiredReferences)
                    {
                        // A reference is covered by a table info whose NodeID and ResultName match
                        // its NodeID and ItemID, or by a shadow info with an equal Reference.
                        // Example: a chart in node B needs A/T1 and node A has a table info named
                        // T1, so A/T1 is not returned.
                        bool covered = all.OfType<TableResultRestoreInfo>().Any(t => t.NodeID == reference.NodeID && t.ResultName == reference.ItemID)
                            || all.OfType<ShadowTableRestoreInfo>().Any(s => s.Reference is not null && s.Reference.Equals(reference));
                        if (!covered)
                        {
                            refs.Add(reference);
                        }
                    }
                }
            }
            return refs;
        }

        /// <summary>
        /// Registers shadow table infos for the references (for the given node) and queues their backups.
        /// </summary>
        public void CreateShadowBackupFiles(Project project, IEnumerable<PropertyReference> references, string nodeID, AppNodeHandler node)
        {
            foreach (PropertyReference reference in references)
            {
                // The shadow info's result name is reference.ToString(), and it is stored under
                // the node that needs the table.
                var info = new ShadowTableRestoreInfo(null, nodeID, reference);
                AddInfo(info);
                QueueJob(info, () =>
                {
                    // The reference is resolved when the job runs, not when it is queued; the
                    // exception is caught in QueueJob and lands in JobExceptions.
                    if (reference.GetCorrespondingResult(project) is not TableReferenceResult tableResult)
                    {
                        throw new InvalidOperationException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_PropertyNotFound, reference.NodeID, reference.ItemID));
                    }
                    info.TableName = tableResult.TableName;
                    info.BackupFile = project.Database.BackupTable(info.TableName);
                });
            }
        }

        #endregion Backup

        #region Restore

        /// <summary>
        /// Restores the node's results from the infos, waiting until done.
        /// </summary>
        public void RestoreResults(Project project, List<BaseResultRestoreInfo> infos, AppNodeHandler node)
        {
            // Blocks until the last of these jobs ends; because jobs run one at a time, every job
            // queued earlier has ended too.
            RestoreResultsAsync(project, infos, node).Wait();
        }

        /// <summary>
        /// Queues the restore of the node's results; the returned task ends when it is done.
        /// </summary>
        public Task RestoreResultsAsync(Project project, List<BaseResultRestoreInfo> infos, AppNodeHandler node)
        {
            // Shadow tables come first, so the tables that charts need exist before the charts;
            // the rest follow in ascending Index. Example: Chart(1), Shadow, Table(0) becomes
            // Shadow, Table(0), Chart(1).
            List<BaseResultRestoreInfo> ordered = infos.Where(i => i != null)
                .OrderBy(i => i is ShadowTableRestoreInfo ? 0 : 1)
                .ThenBy(i => i.Index)
                .ToList();
            Task last = Task.CompletedTask;
            foreach (BaseResultRestoreInfo info in ordered)
            {
                last = QueueJob(info, () => RestoreResult(project, info, node));
            }
            // For an empty list this is a completed task.
            return last;
        }

        private void RestoreResult(Project project, BaseResultRestoreInfo info, AppNodeHandler node)
        {
            BaseResult result = null;
            switch (info)
            {
                // A shadow info only puts the table back into the database; no result is created
                // for it.
                case ShadowTableRestoreInfo shadowInfo:
                    RestoreTable(project, shadowInfo.TableName, shadowInfo.BackupFile);
                    return;
                case TableResultRestoreInfo tableInfo:
                    RestoreTable(project, tableInfo.TableName, tableInfo.BackupFile);
                    result = new TableReferenceResult(tableInfo.ResultName, new TableReferenceDataObject(tableInfo.TableName),
                        tableInfo.Layout ?? new TableLayoutDataObject(), project, tableInfo.FunctionName, tableInfo.SourceParameter);
                    break;
                case TextResultRestoreInfo textInfo:
                    result = new TextResult(textInfo.ResultName, new FreezableTextDataObject { Value = textInfo.Text }, project, textInfo.FunctionName);
                    break;
                case ChartResultRestoreInfo chartInfo:
                    {
                        string xml = File.ReadAllText(Path.Combine(project.Database.GetBackupLocation(), chartInfo.BackupFile));
                        ChartResult chartResult = (ChartResult)XMLFunctions.StringToObject(xml, typeof(ChartResult), Application.EXTRA_TYPES);
                        chartResult.RebuildAfterLoad(project);
                        result = chartResult;
                    }
                    break;
            }

            // Without an app, a table info's table is still restored to the database, but no
            // result is inserted.
            if (result == null || node?.App == null)
            {
                return;
            }
            // The reference uses the restoring node's LocalID, not info.NodeID.
            result.SetPropertyReference(new PropertyReference(node.LocalID, result.Name));
            lock (node.App.Results)
            {
                // Any result with the same name is replaced rather than duplicated.
                node.App.Results.RemoveAll(r => r != null && r.Name == result.Name);
                // Index is clamped to the current list: Index 5 with 2 results inserts at 2, and a
                // negative Index inserts at 0.
                node.App.Results.Insert(Math.Min(Math.Max(info.Index, 0), node.App.Results.Count), result);
                node.App.Properties[result.Name] = result.DataObject;
            }
        }

        /// <summary>
        /// Restores the table from its backup unless the database holds it already.
        /// </summary>
        private static void RestoreTable(Project project, string tableName, string backupFile)
        {
            // An existing table is kept, so restoring again adds no duplicate; an empty tableName
            // always restores from the backup.
            if (!string.IsNullOrWhiteSpace(tableName) && project.Database.TableExists(tableName))
            {
                return;
            }
            var table = project.Database.RestoreTable(backupFile);
            project.Database.AddTable(table);
            project.Database.Save(true);
        }

        #endregion Restore

        #region Jobs

        private Task QueueJob(BaseResultRestoreInfo info, Action job)
        {
            // Counters rise before chaining, so IsBusy is true as soon as QueueJob returns.
            Interlocked.Increment(ref _pendingJobs);
            _runningNodeJobs.AddOrUpdate(info.NodeID ?? string.Empty, 1, (_, c) => c + 1);
            lock (_lock)
            {
                // With TaskContinuationOptions.None the job runs whatever the outcome of the
                // previous task; since the job catches everything, the chain never faults, and
                // TaskScheduler.Default runs it on the thread pool rather than the caller's
                // context.
                _jobQueue = _jobQueue.ContinueWith(_ =>
                {
                    try
                    {
                        job();
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error(ex, $"Result backup/restore job failed for {info.NodeID}/{info.ResultName}");
                        // A later failure with the same nodeID/resultName key overwrites the
                        // earlier entry.
                        JobExceptions[$"{info.NodeID}/{info.ResultName}"] = new Tuple<BaseResultRestoreInfo, Exception>(info, ex);
                    }
                    finally
                    {
                        // Clamped at zero so the count cannot go negative.
                        _runningNodeJobs.AddOrUpdate(info.NodeID ?? string.Empty, 0, (_, c) => Math.Max(0, c - 1));
                        Interlocked.Decrement(ref _pendingJobs);
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                return _jobQueue;
            }
        }

        /// <summary>
        /// Waits until all queued jobs are done, reporting progress over jobCount jobs on the task.
        /// True when no job failed.
        /// </summary>
        public async Task<bool> WaitForJobsAsync(int jobCount, BaseTask task = null)
        {
            Task queue;
            lock (_lock)
            {
                // Snapshot of the tail: jobs queued after this point are not awaited.
                queue = _jobQueue;
            }
            DateTime start = DateTime.Now;
            while (!queue.IsCompleted)
            {
                // Estimate of finished jobs; pending jobs queued by other callers are subtracted
                // too, hence the clamp. Example: jobCount 10 and 4 pending gives 6.
                int done = Math.Max(0, jobCount - Volatile.Read(ref _pendingJobs));
                task?.RaiseProgressEvent(done, done, jobCount, start);
                // Wakes at least every 200 ms to report progress until the queue ends.
                await Task.WhenAny(queue, Task.Delay(200)).ConfigureAwait(false);
            }
            task?.RaiseProgressEvent(jobCount, jobCount, jobCount, start);
            // Also false for failures recorded before this wait, up to the last
            // ClearJobExceptions.
            return JobExceptions.IsEmpty;
        }

        #endregion Jobs
    }
}
