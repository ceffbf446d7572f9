/*
 * Opens a zip archive, lists the names of its file entries, then removes the entries named by the
 * caller and saves the archive in place, reporting text messages, percentage progress and elapsed
 * seconds through caller-supplied callbacks. init must return true before RemoveAndSave does
 * anything, because RemoveAndSave returns at once while IsOk is false. RemoveAndSave ends by
 * disposing the archive.
 */
using Ionic.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Base
{
    public class IonicWrap
    {
       
        private ZipFile zip;
        private string path;
        /// <summary>
        /// Folder passed to the archive as TempFileFolder for the files it writes while saving.
        /// </summary>
        private string temp;
        public bool IsOk;
        public List<string> Entries;
        public Action<string> message;
        public Action<int> progress;
        /// <summary>Hears every save step; setting Cancel on it stops the save and keeps the archive as it was.</summary>
        public Action<SaveProgressEventArgs> processEvent;
        public int time;
        /// <summary>
        /// Set when either opening or saving throws; the exception text goes out through message.
        /// </summary>
        public bool HasError;

        Stopwatch stopwatch;

        public IonicWrap(string path, string temp)
        {
            this.path = path;
            this.temp = temp;

        }


        public bool init(Action<string> msg, Action<int> progr)
        {
            message = msg;
            progress = progr;
            stopwatch = Stopwatch.StartNew();

            try
            {
                message?.Invoke("...open archive...");
                this.zip = new ZipFile(path);
                this.zip.TempFileFolder = temp;

                message?.Invoke("...read entries...");
                this.Entries = zip.Where(en => !en.IsDirectory).Select(en => en.FileName.CorrectName()).ToList();

            }
            catch (Exception exception)
            {
                message?.Invoke(" Error: " + exception.Message);
                HasError = true;
                return false;
            }

            // An archive with only directories or no entries leaves Entries null and IsOk false,
            // so a later RemoveAndSave does nothing.
            if (Entries?.Count() == 0)
            {
                Entries = null;
                message?.Invoke(" entries.count = 0");
            }
            else
            {
                IsOk = true;
            }

            return IsOk;
        }

        public void RemoveAndSave(IEnumerable<string> names)
        {
            if (IsOk == false) return;

            // Ordinal ignore-case matching means "A.txt" also removes "a.TXT"; duplicate names
            // collapse to one.
            var set = new SortedSet<string>(names, StringComparer.OrdinalIgnoreCase);
            message?.Invoke("...delete entries...");
            // ToList takes a snapshot first, so entries are not removed from the archive while it
            // is being enumerated.
            zip.Where(en => set.Contains(en.CorrectName()))?.ToList().ForEach(en => zip.RemoveEntry(en));
            message?.Invoke("...save changes...");

            int progressCounter = 0;
            int lastProgress = 0;
            this.zip.SaveProgress += (sender, e) =>
            {
                processEvent?.Invoke(e);
                if (e.EventType != ZipProgressEventType.Saving_AfterWriteEntry)
                    return;

                // The counter is read before it increments, so with 50 entries the events give 0,
                // 2, 4 and so on, and progress is sent only after a rise of at least 2 points.
                int value = 100 * (progressCounter++) / Entries.Count;
                if (value - lastProgress >= 2)
                    progress?.Invoke(lastProgress = value);
            };

            try
            {
                this.zip.Save();
            }
            catch (Exception exception)
            {
                message?.Invoke(" Error: " + exception.Message);
                HasError = true;
            }

            // Sends 100 whether or not the save succeeded.
            this.progress?.Invoke(100);

            this.Dispose();

            if (HasError == false)
                this.message?.Invoke(" disposed ");

            this.stopwatch?.Stop();
            // Integer conversion drops the fraction, so 2999 ms gives 2.
            time = (int) (stopwatch?.ElapsedMilliseconds / 1000);
        }


        public void Dispose()
        {
            this.zip?.Dispose();
        
        }
    }
}
