/*
 * Tracks folders by path, each with the UTC tick count from when it was first added, and picks out
 * folders that have gone unused long enough to be cleaned up. AddFolderPath records a path once,
 * and RefreshCustomDBFolderDict drops entries whose directory no longer exists.
 * GetCleanupCustomDBFolders refreshes first, then returns the paths whose directory last-write
 * time and recorded time are both at least the threshold in days old. The public dictionary field
 * carries the state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NordaRa.GeneralTypes;

namespace ApplicationLogic;

[Serializable]
public class CustomDBFolderHistoryHandler
{
    public SerializableDictionary<string, Int64> CustomDBFolderDict = new SerializableDictionary<string, Int64>();

	public CustomDBFolderHistoryHandler()
	{
	}

    public void AddFolderPath(string path)
    {
        if (String.IsNullOrEmpty(path))
        {
            return;
        }

        // TryAdd leaves an existing entry alone, so a repeated path keeps its first timestamp
        // rather than having it refreshed.
        CustomDBFolderDict.TryAdd(path, DateTime.UtcNow.Ticks);
    }

    public void RefreshCustomDBFolderDict()
    {
        if (CustomDBFolderDict != null && CustomDBFolderDict.Count > 0)
        {
            List<string> customDBFolderDictKeys = new List<string>();
            // The keys are copied first because removing entries from the dictionary while
            // enumerating it would throw.
            customDBFolderDictKeys.AddRange(CustomDBFolderDict.Keys);

            foreach (string customDBFolder in customDBFolderDictKeys)
            {
                try
                {
                    if (!Directory.Exists(customDBFolder))
                    {
                        CustomDBFolderDict.Remove(customDBFolder);
                    }
                }
                catch
                {
                    // A folder whose check throws is kept, and the loop moves on to the next.
                    continue;
                }
            }
        }
    }

    public List<string> GetCleanupCustomDBFolders(int thresholdDays)
    {
        RefreshCustomDBFolderDict();
        List<string> cleanupCandidates = new List<string>();

        // A threshold of zero or less returns an empty list.
        if(CustomDBFolderDict != null && CustomDBFolderDict.Count > 0 && thresholdDays > 0)
        {
            List<string> customDBFolderDictKeys = new List<string>();
            customDBFolderDictKeys.AddRange(CustomDBFolderDict.Keys);

            Int64 nowTicks = DateTime.UtcNow.Ticks;

            foreach (string customDBFolder in customDBFolderDictKeys)
            {
                try
                {
                    if (Directory.Exists(customDBFolder))
                    {
                        bool shallBeCleanedUp = false;

                        DirectoryInfo dirInfo = new DirectoryInfo(customDBFolder);
                        Int64 dirLastWriteTicks = dirInfo.LastWriteTimeUtc.Ticks;

                        Int64 lastAccessTime = CustomDBFolderDict[customDBFolder];

                        //when time is messed up by changes with DLS, time differences can become negative and may cause inproper results
                        if (nowTicks > dirLastWriteTicks && nowTicks > lastAccessTime)
                        {
                            TimeSpan dirDaysDiff = new TimeSpan(nowTicks - dirLastWriteTicks);
                            TimeSpan lastAccessDaysDiff = new TimeSpan(nowTicks - lastAccessTime);

                            // Both ages must reach the threshold. For example, with a 30-day
                            // threshold, a folder last written 40 days ago but added 10 days ago
                            // is not a candidate.
                            if (dirDaysDiff.TotalDays >= thresholdDays && lastAccessDaysDiff.TotalDays >= thresholdDays)
                            {
                                shallBeCleanedUp = true;
                            }
                        }

                        if (shallBeCleanedUp)
                        {
                            cleanupCandidates.Add(customDBFolder);
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }
        }

        return cleanupCandidates;
    }
}
