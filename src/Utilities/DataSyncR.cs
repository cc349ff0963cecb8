/*
 * Queues batches of serializable items as JSON array text. It later uploads them one by one
 * through Network.UploadDataX and collects the error text of each batch whose upload fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Balloons.Database;

namespace Balloons.Utilities
{
    public class DataSyncR
    {
        private struct DataHolder
        {
            public int SenderID;
            public string Error;
            public string Data;
            public Action<SimpleJSON.JSONArray> Action;
        }

        private Queue<DataHolder> _syncQueue = new Queue<DataHolder>();
        private List<string> _errorList;

        public bool HasItem => _syncQueue.Count > 0;
        public int Count => _syncQueue.Count;

        /// <summary>
        /// Joins each item's Serialize output with commas and wraps it in brackets. Two items
        /// serializing to A and B give "[A,B]"; an empty list gives "[]".
        /// </summary>
        public void Add<T>(int senderID, string error, List<T> data, Action<SimpleJSON.JSONArray> action) where T : ISerializable
        {
            string json = "[";
            foreach (T item in data)
            {
                json += $"{item.Serialize()},";
            }
            json = (data.Count > 0 ? json.Substring(0, json.Length - 1) : json) + "]";

            _syncQueue.Enqueue(new DataHolder { SenderID = senderID, Data = json, Error = error, Action = action });
        }
        /// <summary>
        /// Drains the queue on a worker task. Each batch is dequeued before its upload, so a failed
        /// batch is not retried. Returns null, not an empty list, when every upload succeeded.
        /// </summary>
        public async Task<List<string>> StartSync()
        {
            _errorList = new List<string>();

            await Task.Run(async () =>
            {
                while (_syncQueue.Count > 0)
                {
                    DataHolder dataHolder = _syncQueue.Dequeue();

                    if (!await Network.UploadDataX(dataHolder.SenderID, dataHolder.Data, dataHolder.Action))
                        _errorList.Add(dataHolder.Error);
                }
            });

            return _errorList.Count > 0 ? _errorList : null;
        }
    }
}
